/*
 * Code-behind for a preview view whose constructor just loads its XAML.
 */
namespace ScreenInStyle.UI.Contents.Hotkeys.LayoutPages;

public partial class LayoutPreviewView : ContentView
{
    public LayoutPreviewView()
    {
        InitializeComponent();
    }
}
