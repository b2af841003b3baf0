using ScreenInStyle.UI.Common;

namespace ScreenInStyle.UI.Contents;

/// <summary>
/// AutoColorModeの設定ページ
/// </summary>
public partial class AutoColorModePage : SisContentPage {
}
