namespace ScreenInStyle.UI.Components;

/// <summary>
/// A check box with its label; Value is bound two-way.
/// </summary>
public class SisCheckBox : ContentView
{
    public static readonly BindableProperty ValueProperty =
        BindableProperty.Create(nameof(Value), typeof(bool), typeof(SisCheckBox), false, BindingMode.TwoWay);

    public static readonly BindableProperty LabelTextProperty =
        BindableProperty.Create(nameof(LabelText), typeof(string), typeof(SisCheckBox), string.Empty);

    public bool Value
    {
        get => (bool)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    public string LabelText
    {
        get => (string)GetValue(LabelTextProperty);
        set => SetValue(LabelTextProperty, value);
    }

    public SisCheckBox()
    {
        var check_box = new CheckBox { VerticalOptions = LayoutOptions.Center };
        check_box.SetBinding(CheckBox.IsCheckedProperty, new Binding(nameof(Value), BindingMode.TwoWay, source: this));

        var label = new Label { VerticalOptions = LayoutOptions.Center };
        label.SetDynamicResource(StyleProperty, "sisBodyLabel");
        label.SetBinding(Label.TextProperty, new Binding(nameof(LabelText), source: this));
        // Clicking the label toggles the box, as with a native check box.
        label.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => Value = !Value) });

        Content = new HorizontalStackLayout { Children = { check_box, label } };
    }
}
