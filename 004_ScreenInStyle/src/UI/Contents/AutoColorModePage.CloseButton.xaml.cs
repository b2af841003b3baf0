/*
 * Part of AutoColorModePage that turns on its close button.
 */
using ScreenInStyle.UI.Common;
using ScreenInStyleCommon.Common;

namespace ScreenInStyle.UI.Contents
{
  public partial class AutoColorModePage : SisContentPage
  {
    /// <summary>
    /// Constant override, so the page never hides the button.
    /// </summary>
    protected override bool DispCloseButton => true;
  }
}
