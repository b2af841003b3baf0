using ScreenInStyle.UI.Common;
using ScreenInStyle.UI.Contents.Slicer;

namespace ScreenInStyle.UI.Contents;

/// <summary>
/// Slicerコンテンツページ
/// </summary>
public partial class SlicerPage : SisContentPage
{
}
