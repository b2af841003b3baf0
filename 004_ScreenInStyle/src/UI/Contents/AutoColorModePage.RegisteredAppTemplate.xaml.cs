/*
 * Builds in code the row template for the registered-app list on the auto color mode page: each
 * row is a two-column grid with the app icon and name on the left and the color mode text on the
 * right. Styles and colors come from GetStaticResource, which checks the page resources first,
 * then the application resources, and throws if neither has the key. The row's enabled state binds
 * to the page view model, while the icon, name and mode bind to the row item itself. A name scope
 * for each row lets the Selected visual state restyle that row's labels by name.
 */
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using ScreenInStyle.UI.Contents.AutoColorModeVM;
using System.Collections.Generic;

namespace ScreenInStyle.UI.Contents;

/// <summary>
/// モニター側の自動色モードページ
/// </summary>
public partial class AutoColorModePage : Common.SisContentPage
{
    /// <summary>
    /// 登録済みアプリ一覧の行テンプレート（アイコン・アプリ名・色モード）
    /// </summary>
    private DataTemplate CreateRegisteredAppTemplate()
    {
        return new DataTemplate(() =>
        {
            var grid = new Grid();
            // The factory runs once per row and makes a new scope each time, so every row can
            // register the same names and its setters resolve only within that row.
            INameScope nameScope = new NameScope();
            NameScope.SetNameScope(grid, nameScope);

            grid.Style = (Style)GetStaticResource("sisCollectionViewGrid");
            // A plain binding would look for Enabled on the row item, so the source walks up the
            // tree to the nearest AutoColorModePageViewModel binding context and the whole row
            // follows the page's Enabled flag.
            grid.SetBinding(VisualElement.IsEnabledProperty, new Binding(
                "Enabled",
                source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(AutoColorModePageViewModel))));
            // The first column is fixed at 380 units and the star column takes whatever width
            // remains for the color mode.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(380d) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            // 選択状態の表示
            var commonStates = new VisualStateGroup { Name = "CommonStates" };
            // The empty Normal state gives the manager a state to return to when a row is
            // deselected, which clears the Selected setters.
            commonStates.States.Add(new VisualState { Name = "Normal" });
            var selectedState = new VisualState { Name = "Selected" };
            selectedState.Setters.Add(new Setter
            {
                Property = VisualElement.BackgroundProperty,
                Value = GetStaticResource("colorSelectedBackground"),
            });
            // TargetName must match a name registered in the scope, here registeredAppName at the
            // label below; renaming one without the other breaks the lookup.
            selectedState.Setters.Add(new Setter
            {
                TargetName = "registeredAppName",
                Property = Label.TextColorProperty,
                Value = GetStaticResource("colorSelectedForeground"),
            });
            selectedState.Setters.Add(new Setter
            {
                TargetName = "registeredColorMode",
                Property = Label.TextColorProperty,
                Value = GetStaticResource("colorSelectedForeground"),
            });
            commonStates.States.Add(selectedState);
            VisualStateManager.GetVisualStateGroups(grid).Add(commonStates);

            // アプリ（アイコン・名前）
            var appBorder = new Border
            {
                Padding = new Thickness(2d, 0d, 0d, 0d),
                Style = (Style)GetStaticResource("sisCollectionViewGridBorder"),
            };
            Grid.SetColumn(appBorder, 0);

            var appStack = new HorizontalStackLayout();

            var registeredAppIcon = new Image
            {
                StyleId = "registeredAppIcon",
                Style = (Style)GetStaticResource("AppIconStyle"),
            };
            registeredAppIcon.SetBinding(Image.SourceProperty, new Binding(nameof(RegisteredAppInfoData.Icon)));
            nameScope.RegisterName("registeredAppIcon", registeredAppIcon);
            appStack.Children.Add(registeredAppIcon);

            var registeredAppName = new Label
            {
                StyleId = "registeredAppName",
                Style = (Style)GetStaticResource("sisCollectionViewGridLabel"),
                HorizontalOptions = LayoutOptions.Start,
            };
            registeredAppName.SetBinding(Label.TextProperty, new Binding(nameof(RegisteredAppInfoData.DisplayName)));
            nameScope.RegisterName("registeredAppName", registeredAppName);
            appStack.Children.Add(registeredAppName);

            appBorder.Content = appStack;
            grid.Children.Add(appBorder);

            // 色モード
            var colorModeBorder = new Border
            {
                Padding = new Thickness(2d, 0d, 0d, 0d),
                Style = (Style)GetStaticResource("sisCollectionViewGridBorder"),
            };
            Grid.SetColumn(colorModeBorder, 1);

            var registeredColorMode = new Label
            {
                StyleId = "registeredColorMode",
                Style = (Style)GetStaticResource("sisCollectionViewGridLabel"),
                HorizontalOptions = LayoutOptions.Center,
            };
            // The dotted path first reads the item's ColorMode and then that object's DisplayText.
            registeredColorMode.SetBinding(Label.TextProperty, new Binding("ColorMode.DisplayText"));
            nameScope.RegisterName("registeredColorMode", registeredColorMode);

            colorModeBorder.Content = registeredColorMode;
            grid.Children.Add(colorModeBorder);

            return grid;
        });
    }

    /// <summary>
    /// ページまたはアプリケーションのリソースから値を取得する
    /// </summary>
    private object GetStaticResource(string key)
    {
        // The page's own resources are checked first, so a key defined both there and on the
        // application resolves to the page's value.
        if (Resources != null && Resources.TryGetValue(key, out var value))
        {
            return value;
        }
        if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
        {
            return value;
        }
        // A missing key fails while the row is being built instead of leaving a style or color
        // unset.
        throw new KeyNotFoundException($"StaticResource not found for key {key}");
    }
}
