namespace ScreenInStyle.UI.Contents
{
    using Microsoft.Maui.Controls;
    using ScreenInStyle.UI.Common;

    /// <summary>
    /// 画面カラーモード画面 のコードビハインド
    /// </summary>
    public partial class AutoColorModePage : SisContentPage
    {
    }
}
