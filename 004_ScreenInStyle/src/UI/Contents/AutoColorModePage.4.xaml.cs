using ScreenInStyle.UI.Common;
using ScreenInStyle.UI.Resources.Localization;
using ScreenInStyleCommon.Common;
using ScreenInStyleCommon.Config;

namespace ScreenInStyle.UI.Contents
{
  public partial class AutoColorModePage : SisContentPage
  {
    /// <summary>
    /// Always true, so this settings page shows its close button.
    /// </summary>
    protected override bool DispCloseButton => true;
  }
}
