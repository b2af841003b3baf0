/*
 * Builds the page's XAML-defined layout, hands navigation to the base page, and binds the page to
 * an injected view model.
 */
using CommunityToolkit.Maui.Behaviors;
using ScreenInStyle.Common.Localization;
using ScreenInStyle.UI.Common;
using ScreenInStyle.UI.Components;

namespace ScreenInStyle.UI.Contents.Hotkeys.LayoutPages;

public partial class LayoutSelectionPage : SisContentPage
{
    public LayoutSelectionPage(INavigationService navigation, LayoutSelectionPageViewModel view_model) : base(navigation)
    {
        InitializeComponent();

        // The page's XAML bindings read from this view model.
        BindingContext = view_model;
    }
}
