/*
 * Builds, in code, the item template for the my-color list, where each row is a fixed-size
 * two-column grid with a key label on the left and a value label on the right. Both labels bind to
 * a MyColorSettingsUIListData item, and the row's enabled state follows the Enabled property of
 * the nearest ancestor MyColorSettingPageViewModel. Each style is looked up by key through
 * GetStaticResource, which checks the page's resources before the application's.
 */
using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using ScreenInStyle.UI.Common;

namespace ScreenInStyle.UI.Contents;

/// <summary>
/// マイカラー設定ページクラスです。
/// </summary>
public partial class MyColorSettingPage : SisContentPage {
  /// <summary>
  /// 一覧のデータテンプレートをロードします。
  /// </summary>
  /// <returns>一覧のデータテンプレート</returns>
  private DataTemplate LoadDataTemplate() {
    // The factory runs once for each row, so every row gets its own grid and name scope.
    return new DataTemplate(() => {
      var grid = new Grid();
      // Each row has its own scope, so the same names in many rows do not clash.
      var nameScope = new NameScope();
      NameScope.SetNameScope(grid, nameScope);
      // FindAncestorBindingContext walks up the visual tree to the first binding context of the
      // view model type.
      grid.SetBinding(Grid.IsEnabledProperty, new Binding {
        Source = new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(MyColorSettingPageViewModel)),
        Path = "Enabled",
        Mode = BindingMode.OneWay
      });

      grid.SetValue(StyleProperty, GetStaticResource("sisCollectionViewGrid"));
      // Together with the next column, this gives each row a fixed width of 214 + 422 = 636.
      grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(214) });
      grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(422) });
      grid.HeightRequest = 34;

      var keyBorder = new Border {
        Style = (Style) GetStaticResource("sisHorizontalCollectionViewGridKeyBorder"),
        Padding = new Thickness(2, 0, 0, 0)
      };
      keyBorder.SetValue(Grid.ColumnProperty, 0);

      var keyText = new Label {
        Style = (Style) GetStaticResource("sisCollectionViewHeaderGridLabel"),
        HorizontalOptions = LayoutOptions.Start
      };
      // The getter returns a tuple whose true means the value resolved, and the handler re-reads
      // the value when the item reports a change to Key.
      keyText.SetBinding(Label.TextProperty, new TypedBinding<MyColorSettingsUIListData, string>(getter: (data) => {
        return (data.Key, true);
      }, setter:(data, value) => {
        data.Key = value;
      }, handlers: new[] {
        new Tuple<Func<MyColorSettingsUIListData, object>, string>(data => data, "Key")
      }));
      keyText.StyleId = "keyText";
      ((INameScope) nameScope).RegisterName("keyText", keyText);
      keyBorder.Content = keyText;
      keyBorder.StyleId = "keyBackground";
      ((INameScope) nameScope).RegisterName("keyBackground", keyBorder);
      grid.Children.Add(keyBorder);

      var valueBorder = new Border {
        Style = (Style) GetStaticResource("sisCollectionViewGridBorder"),
        Padding = new Thickness(2, 0, 0, 0)
      };
      valueBorder.SetValue(Grid.ColumnProperty, 1);

      var valueText = new Label {
        Style = (Style) GetStaticResource("sisCollectionViewGridLabel"),
        HorizontalOptions = LayoutOptions.Start
      };
      // The same pattern as the key label, but it listens for changes to Value.
      valueText.SetBinding(Label.TextProperty, new TypedBinding<MyColorSettingsUIListData, string>(getter: (data) => {
        return (data.Value, true);
      }, setter: (data, value) => {
        data.Value = value;
      }, handlers: new[] {
        new Tuple<Func<MyColorSettingsUIListData, object>, string>(data => data, "Value")
      }));
      valueText.StyleId = "valueText";
      ((INameScope) nameScope).RegisterName("valueText", valueText);
      valueBorder.Content = valueText;

      grid.Children.Add(valueBorder);
      return grid;
    });
  }

  /// <summary>
  /// ページまたはアプリケーションのリソースから値を取得します。
  /// </summary>
  /// <param name="key">リソースキー</param>
  /// <returns>リソースの値</returns>
  private object GetStaticResource(string key) {
    // Page resources take priority over application resources with the same key.
    if (Resources.TryGetValue(key, out var value)) {
      return value;
    }
    // Returns null when neither dictionary has the key or there is no current application.
    return Application.Current?.Resources.TryGetValue(key, out value) == true ? value : null;
  }
}
