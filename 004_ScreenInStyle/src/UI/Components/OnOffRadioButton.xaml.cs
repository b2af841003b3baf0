/*
 * Wraps an on/off radio pair as a view whose Value binds two-way; assigning None unchecks both
 * buttons.
 */
using ScreenInStyle.Common.Localization;

namespace ScreenInStyle.UI.Components;

public partial class OnOffRadioButton : ContentView
  {
    public static readonly BindableProperty ValueProperty =
      BindableProperty.Create(nameof(Value), typeof(OnOffRadioValue), typeof(OnOffRadioButton), OnOffRadioValue.None, BindingMode.TwoWay);
    
    public OnOffRadioValue Value
    {
      get => (OnOffRadioValue)GetValue(ValueProperty);
      set
      {
        // None has no matching button, so both are unchecked explicitly; the null checks guard
        // against assignment before InitializeComponent creates the buttons.
        if (value == OnOffRadioValue.None)
        {
          if (OnRadioButton != null)
            OnRadioButton.IsChecked = false;
          if (OffRadioButton != null)
            OffRadioButton.IsChecked = false;
        }
        SetValue(ValueProperty, value);
      }
    }
    
    public OnOffRadioButton()
    {
      InitializeComponent();
    }
  }
