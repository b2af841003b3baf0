/*
 * Builds in code the item template for the app list on the auto color mode page. Each item is a
 * grid holding a bordered row with an icon and a name, bound to an app info item's icon and
 * display name. Styles and colors are looked up by key, first in the page's resources and then in
 * the application's, and a missing key throws. The grid hides itself when the display name is
 * empty, and it takes its enabled state from the page view model. A Selected visual state changes
 * the background and the label's text color.
 */
using CommunityToolkit.Maui.Converters;
using CommunityToolkit.Maui.Core;
using Microsoft.Maui.Controls.Internals;
using ScreenInStyle.Common.Localization;
using ScreenInStyle.UI.Common;
using ScreenInStyle.UI.Contents.AutoColorModeVM;
using System.Collections.Generic;

namespace ScreenInStyle.UI.Contents;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class AutoColorModePage : SisContentPage
{
    private DataTemplate CreateAppInfoItemTemplate()
    {
        // The factory runs once for each item that is built, so every item gets its own grid, name
        // scope and controls.
        return new DataTemplate(() =>
        {
            var grid = new Grid();
            // The Selected state's setter finds the label by its registered name "appName" in this
            // scope.
            var nameScope = new NameScope();
            NameScope.SetNameScope(grid, nameScope);

            // A null or empty display name makes the converter return false, so that item is
            // hidden.
            grid.SetBinding(VisualElement.IsVisibleProperty,
                new Binding(nameof(AppInfoData.DisplayName), converter: new IsStringNotNullOrEmptyConverter()));
            // Enabled comes from the nearest ancestor whose binding context is an
            // AutoColorModePageViewModel, not from the item itself.
            grid.SetBinding(VisualElement.IsEnabledProperty,
                new Binding("Enabled",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(AutoColorModePageViewModel))));
            grid.Style = (Style)FindStaticResource("sisCollectionViewGrid");

            var appIcon = new Image { StyleId = "appIcon" };
            ((INameScope)nameScope).RegisterName("appIcon", appIcon);
            appIcon.SetBinding(Image.SourceProperty, new Binding(nameof(AppInfoData.Icon)));
            appIcon.Style = (Style)FindStaticResource("AppIconStyle");

            var appName = new Label { StyleId = "appName" };
            ((INameScope)nameScope).RegisterName("appName", appName);
            appName.SetBinding(Label.TextProperty, new Binding(nameof(AppInfoData.DisplayName)));
            appName.Style = (Style)FindStaticResource("sisCollectionViewGridLabel");
            appName.HorizontalOptions = LayoutOptions.Start;

            // Normal has no setters, so leaving Selected drops its overrides and the styled values
            // show again.
            var commonStates = new VisualStateGroup { Name = "CommonStates" };
            commonStates.States.Add(new VisualState { Name = "Normal" });
            var selected = new VisualState { Name = "Selected" };
            selected.Setters.Add(new Setter
            {
                Property = VisualElement.BackgroundProperty,
                Value = FindStaticResource("colorSelectedBackground")
            });
            selected.Setters.Add(new Setter
            {
                TargetName = "appName",
                Property = Label.TextColorProperty,
                Value = FindStaticResource("colorSelectedForeground")
            });
            commonStates.States.Add(selected);
            VisualStateManager.GetVisualStateGroups(grid).Add(commonStates);

            var stack = new HorizontalStackLayout();
            stack.Children.Add(appIcon);
            stack.Children.Add(appName);

            var border = new Border
            {
                Padding = new Thickness(2, 0, 0, 0),
                Style = (Style)FindStaticResource("sisCollectionViewGridBorder"),
                Content = stack
            };

            grid.Children.Add(border);
            return grid;
        });
    }

    /// <summary>
    /// Page resources are checked first, so a key found in both the page and the application
    /// resolves to the page's value. The exception is thrown while an item is being built.
    /// </summary>
    private object FindStaticResource(string key)
    {
        if (Resources != null && Resources.TryGetValue(key, out var value))
            return value;
        if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            return value;
        throw new KeyNotFoundException($"StaticResource not found for key {key}");
    }
}
