using ScreenInStyle.MonitorManagement;
using ScreenInStyle.UI.Common;

namespace ScreenInStyle.UI.Contents
{
    /// <summary>
    /// ボリュームとエコビュー・ＡＩオプティマイザの画面。
    /// </summary>
    public partial class VolumeAndEcoPage : SisContentPage
    {
    }
}
