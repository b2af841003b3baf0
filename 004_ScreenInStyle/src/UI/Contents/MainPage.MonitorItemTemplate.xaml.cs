/*
 * Builds the monitor list's row template in code. Each row is a three-column grid of bordered
 * labels, bound to the row item's monitor name, auto eco view status and information text. The
 * constructor installs this template right after InitializeComponent and before the view model is
 * assigned. A name scope per row lets the Selected visual state recolor the three labels by name.
 * Styles and colors are looked up first in the page's resources, then in the application's.
 */
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls;
using ScreenInStyle.Common.Localization;
using ScreenInStyle.UI.Common;
using ScreenInStyle.Common.Logging;
using Microsoft.Maui.Layouts;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Maui.Views.Mopups;
using System.Reactive.Linq;
using Microsoft.Maui.Controls.Internals;
using System.Threading;
using CommunityToolkit.Maui;
using System.Reactive.Disposables;

namespace ScreenInStyle.UI.Contents;

public partial class MainPage : SisContentPage
{
    /// <summary>
    /// MainPageのコンストラクタです。
    /// </summary>
    /// <param name="mainPageViewModel"></param>
    public MainPage(IMainPageViewModel mainPageViewModel)
    {
        InitializeComponent();
        // MonitorList exists only after InitializeComponent has run, so this assignment has to
        // come after it.
        MonitorList.ItemTemplate = CreateMonitorItemTemplate();
        this.ViewModel = mainPageViewModel;
    }

    /// <summary>
    /// モニター一覧の各行を表示するテンプレートを作成します。
    /// </summary>
    /// <returns></returns>
    private DataTemplate CreateMonitorItemTemplate()
    {
        return new DataTemplate(() =>
        {
            var grid = new Grid();
            // Each row gets its own name scope so the Selected state's TargetName setters resolve
            // to this row's labels rather than another row's. The RegisterName calls below are
            // what make those targets findable.
            var scope = new NameScope();
            NameScope.SetNameScope(grid, scope);

            var monitorLabel = new Label { StyleId = "monitor" };
            var autoEcoViewLabel = new Label { StyleId = "autoEcoView" };
            var informationLabel = new Label { StyleId = "information" };
            ((INameScope)scope).RegisterName("monitor", monitorLabel);
            ((INameScope)scope).RegisterName("autoEcoView", autoEcoViewLabel);
            ((INameScope)scope).RegisterName("information", informationLabel);

            // FindTemplateResource returns null for a missing key, so the cast yields a null style
            // instead of throwing.
            grid.Style = (Style)FindTemplateResource("sisCollectionViewGrid");
            // The name column is 350 units wide and the status column is 155. The information
            // column takes whatever width remains.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(350) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(155) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            // 選択状態の表示切り替え
            var commonStates = new VisualStateGroup { Name = "CommonStates" };
            // Normal has no setters, so leaving selection drops the Selected setters and restores
            // the values set outside the state.
            commonStates.States.Add(new VisualState { Name = "Normal" });
            // Selection changes the grid background and the text color of each of the three labels
            // registered above.
            var selected = new VisualState { Name = "Selected" };
            selected.Setters.Add(new Setter
            {
                Property = VisualElement.BackgroundProperty,
                Value = FindTemplateResource("colorSelectedBackground"),
            });
            selected.Setters.Add(new Setter
            {
                TargetName = "monitor",
                Property = Label.TextColorProperty,
                Value = FindTemplateResource("colorSelectedForeground"),
            });
            selected.Setters.Add(new Setter
            {
                TargetName = "autoEcoView",
                Property = Label.TextColorProperty,
                Value = FindTemplateResource("colorSelectedForeground"),
            });
            selected.Setters.Add(new Setter
            {
                TargetName = "information",
                Property = Label.TextColorProperty,
                Value = FindTemplateResource("colorSelectedForeground"),
            });
            commonStates.States.Add(selected);
            VisualStateManager.SetVisualStateGroups(grid, new VisualStateGroupList { commonStates });

            // Binding paths are resolved against the row's item, which the collection sets as the
            // row's BindingContext.
            monitorLabel.SetBinding(Label.TextProperty, "Monitor.IdentifiableName");
            grid.Children.Add(CreateMonitorItemCell(monitorLabel, 0, new Thickness(-2, -1, 1, 0)));

            autoEcoViewLabel.SetBinding(Label.TextProperty, "AutoEcoViewStatusText");
            grid.Children.Add(CreateMonitorItemCell(autoEcoViewLabel, 1, new Thickness(-2, -1, 1, 0)));

            informationLabel.SetBinding(Label.TextProperty, "InformationText");
            // The last cell uses -1 on the right margin, where the other two cells use 1. All
            // three cells share the -2 left and -1 top offsets.
            grid.Children.Add(CreateMonitorItemCell(informationLabel, 2, new Thickness(-2, -1, -1, 0)));

            return grid;
        });
    }

    /// <summary>
    /// モニター一覧の1セル分の枠を作成します。
    /// </summary>
    /// <param name="label"></param>
    /// <param name="column"></param>
    /// <param name="margin"></param>
    /// <returns></returns>
    private Border CreateMonitorItemCell(Label label, int column, Thickness margin)
    {
        // The same label style is applied to all three labels, because every cell is built through
        // this method.
        label.Style = (Style)FindTemplateResource("sisCollectionViewGridLabel");

        var border = new Border
        {
            Margin = margin,
            Style = (Style)FindTemplateResource("sisCollectionViewGridBorder"),
            Content = label,
        };
        Grid.SetColumn(border, column);
        return border;
    }

    /// <summary>
    /// ページまたはアプリケーションのリソースを取得します。
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    private object FindTemplateResource(string key)
    {
        // Page resources take precedence over application ones, so a key defined in both returns
        // the page's value. A key found in neither returns null.
        if (Resources.TryGetValue(key, out var value))
        {
            return value;
        }

        if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
        {
            return value;
        }

        return null;
    }
}
