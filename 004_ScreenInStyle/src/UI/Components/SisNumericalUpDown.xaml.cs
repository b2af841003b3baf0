/*
 * Provides an iOS numeric spin box in .NET MAUI. It holds a bindable decimal Value, shown in a
 * text entry with increment and decrement buttons. When the entry's native UITextField appears, it
 * gets a delegate that receives this control, and CanChangeText judges proposed edits from text
 * and selection range. On unfocus or Completed, the text is parsed into Value. The Value setter
 * enforces Minimum and Maximum according to OutOfRangePolicy, and the buttons move Value by Step,
 * clamped to those bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Maui.Controls;

namespace ScreenInStyle.UI.Components;
public partial class SisNumericalUpDown : ContentView
{
    public decimal Minimum { get; set; } = 0;
    public decimal Maximum { get; set; } = decimal.MaxValue;
    public decimal Step { get; set; } = 1;
    public bool DecimalPlaces { get; set; } = false;
    public OutOfRangePolicy OutOfRangePolicy { get; set; } = OutOfRangePolicy.RestoreLast;

    public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value),
        typeof(decimal), typeof(SisNumericalUpDown), 0m, BindingMode.TwoWay,
        propertyChanged: OnValueChanged);

    public static readonly BindableProperty IsReadOnlyProperty = BindableProperty.Create(nameof(IsReadOnly), typeof(bool), typeof(SisNumericalUpDown), false, BindingMode.OneWay);

    private static void OnValueChanged(BindableObject bindable, object old_value, object new_value)
    {
        if (bindable is SisNumericalUpDown control)
        {
            if (new_value is decimal value)
            {
                control.Value = value;
            }
        }
    }

    public decimal Value
    {
        get => (decimal)GetValue(ValueProperty);
        set
        {
            ValueTextBox.Text = Value.ToString();
            ForceSetColor();
            if (Value == value) return;
            if (value < Minimum)
            {
                // Under RestoreLast a too-small value becomes Minimum (Minimum 0, input -5 gives
                // 0); any other policy keeps the current Value.
                decimal v = OutOfRangePolicy == OutOfRangePolicy.RestoreLast ? Minimum : Value;
                SetValue(ValueProperty, v);
                // If v equals the stored value, SetValue raises no change callback, so the text is
                // reset here directly.
                ValueTextBox.Text = Value.ToString();
            }
            else if (value > Maximum)
            {
                decimal v = OutOfRangePolicy == OutOfRangePolicy.RestoreLast ? Maximum : Value;
                SetValue(ValueProperty, v);
                ValueTextBox.Text = Value.ToString();
            }
            else
            {
                SetValue(ValueProperty, value);
            }
        }
    }

    public bool IsReadOnly
    {
        get => (bool)GetValue(IsReadOnlyProperty);
        set => SetValue(IsReadOnlyProperty, value);
    }

    public SisNumericalUpDown()
    {
        InitializeComponent();
        ValueTextBox.Text = Value.ToString();
        ValueTextBox.HandlerChanged += (o, e) =>
        {
            // Runs whenever the handler changes, so a recreated native view gets a new delegate
            // too.
            if (ValueTextBox.Handler?.PlatformView is UIKit.UITextField textField)
            {
                textField.Delegate = new UITextFieldDelegateForSisNumericUpDown(this);
            }
        };
    }

    public bool CanChangeText(string current_text, string append_characters, int selected_range_start, int selected_range_end)
    {
        // Edits are checked by the characters inserted, not the whole text: a minus is refused
        // when Minimum is non-negative, and separators are refused without DecimalPlaces.
        if (Minimum >= 0 && append_characters.Contains("-")) return false;
        if (!DecimalPlaces)
        {
            if (append_characters.Contains(".") || append_characters.Contains(","))
            {
                return false;
            }
        }
        var text = current_text;
        // A zero-length selection is an insertion point; otherwise the selected span is replaced,
        // e.g. "123" with 1..2 replaced by "9" gives "193".
        var selected_length = selected_range_end - selected_range_start;
        if (selected_length == 0)
        {
            text = text.Insert(selected_range_start, append_characters);
        }
        else
        {
            text = text.Remove(selected_range_start, selected_length);
            text = text.Insert(selected_range_start, append_characters);
        }
        if (decimal.TryParse(text, out var value))
        {
            if (!DecimalPlaces && value != Math.Truncate(value)) return false;
        }
        else
        {
            // By operator grouping, a lone "." passes only with DecimalPlaces, while a lone "," or
            // "-" passes either way.
            if (DecimalPlaces && text == "." || text == "," || text == "-")
            {
                // decimal 判定時に -.1 みないな値が取得できないたえの対応
            }
            else if (text == "" || text == "\n")
            {
                // backspace で消去した場合や、キーボードの完了を押した時の動作対応
            }
            else return false;
        }
        return true;
    }

    private void ApplyValue()
    {
        if (decimal.TryParse(ValueTextBox.GetValue(Entry.TextProperty).ToString(), out var value))
        {
            // Without DecimalPlaces the parsed text is floored, so 2.7 is stored as 2 and -2.5 as -3.
            Value = DecimalPlaces ? value : Math.Floor(value);
        }
        else
        {
            // Unparseable text is discarded and the entry shows the stored Value again.
            ValueTextBox.Text = Value.ToString();
        }
    }

    private void Increment(decimal? inc_step = null)
    {
        var value = inc_step ?? Step;
        // The comparison is strict, so landing exactly on Maximum also takes the clamp branch;
        // with Value 8, Step 5, Maximum 10 the result is 10.
        if ((Value + value) < Maximum)
        {
            Value = Value + value;
        }
        else
        {
            Value = Maximum;
        }
    }

    private void Decrement(decimal? dec_step = null)
    {
        var value = dec_step ?? Step;
        // Mirrors Increment: Value 3, Step 5, Minimum 0 gives 0.
        if ((Value - value) > Minimum)
        {
            Value = Value - value;
        }
        else
        {
            Value = Minimum;
        }
    }
    private void ValueTextBox_Unfocused(object sender, FocusEventArgs e)
    {
        ApplyValue();
    }

    private void ValueTextBox_Focused(object sender, FocusEventArgs e)
    {
    }

    private void ValueTextBox_Completed(object sender, EventArgs e)
    {
        ApplyValue();
    }

    private void IncrementButton_Click(object sender, EventArgs e)
    {
        // Taps on a disabled control are ignored.
        if (this.IsEnabled) Increment();
    }

    private void DecrementButton_Click(object sender, EventArgs e)
    {
        if (this.IsEnabled) Decrement();
    }

    private void ForceSetColor()
    {
        if (ValueTextBox.Handler?.PlatformView is UIKit.UITextField textField)
        {
            // Enabled text is black and disabled text is a fixed gray, reapplied on every Value
            // assignment.
            textField.TextColor = this.IsEnabled ? UIKit.UIColor.Black : UIKit.UIColor.FromRGB(136, 136, 137);
        }
    }
}
