namespace ScreenInStyle.UI.Contents
{
    using Microsoft.Maui.Controls;
    using ScreenInStyle.UI.Common;
    using ScreenInStyle.UI.Interaction;

    /// <summary>
    /// 画面カラーモード画面 のコードビハインド
    /// </summary>
    public partial class AutoColorModePage : SisContentPage
    {
    }
}
