/*
 * Content page that builds its XAML controls and binds them to the given slicer view model,
 * handing navigation to the base page.
 */
using ScreenInStyle.UI.Common;
using ScreenInStyle.UI.Contents.Slicer;

namespace ScreenInStyle.UI.Contents;

public partial class SlicerPage : SisContentPage
{
  public SlicerPage(SlicerPageViewModel view_model, INavigationService navigation)
    : base( navigation )
  {
    InitializeComponent();
    BindingContext = view_model;
  }
}
