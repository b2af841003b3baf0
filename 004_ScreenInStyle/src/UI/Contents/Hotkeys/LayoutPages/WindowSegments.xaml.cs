/*
 * Exposes a collection of layout setting items as a two-way bindable property, so a hosting page
 * can bind and share that list.
 */
using System.Collections.ObjectModel;

namespace ScreenInStyle.UI.Contents.Hotkeys.LayoutPages;

public partial class WindowSegments : ContentView
{
    /// <summary>
    /// No change callback is registered, so assigning Items runs nothing here.
    /// </summary>
    public static readonly BindableProperty ItemsProperty = BindableProperty.Create(
        "Items",
        typeof(ObservableCollection<LayoutSettingItem>),
        typeof(WindowSegments), defaultBindingMode: BindingMode.TwoWay, propertyChanged:null!);
    public ObservableCollection<LayoutSettingItem> Items
    {
        get => (ObservableCollection<LayoutSettingItem>)GetValue(ItemsProperty);
        set => SetValue(ItemsProperty, value);
    }

    public WindowSegments()
    {
        // Builds the XAML-declared child elements.
        InitializeComponent();

        
    }
}
