using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace ScreenInStyle.Views.Controls
{
    /// <summary>
    /// Numeric up/down box: a text box with step buttons, arrow keys and wheel, kept within
    /// Minimum..Maximum. ValueChanged is raised for every change of Value.
    /// </summary>
    public partial class SisNumericalUpDown : UserControl
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(decimal), typeof(SisNumericalUpDown), new PropertyMetadata(decimal.Zero, OnValueChanged));

        public event EventHandler<decimal> ValueChanged;

        public decimal Value
        {
            get { return (decimal)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, Math.Min(Math.Max(value, Minimum), Maximum)); }
        }

        public decimal Minimum { get; set; }
        public decimal Maximum { get; set; } = decimal.MaxValue;
        public decimal Step { get; set; } = decimal.One;

        public SisNumericalUpDown()
        {
            InitializeComponent();
        }

        private static void OnValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var control = (SisNumericalUpDown)obj;
            control.ValueChanged?.Invoke(control, (decimal)e.NewValue);
        }

        /// <summary>
        /// Commits the typed text (clamped to the range); text that is not a whole number puts the
        /// current Value back into the box.
        /// </summary>
        private void ApplyValue()
        {
            if (decimal.TryParse(ValueTextBox.Text, out var value) && value == decimal.Truncate(value))
            {
                Value = value;
            }
            BindingOperations.GetBindingExpression(ValueTextBox, TextBox.TextProperty)?.UpdateTarget();
        }

        private void ValueTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            foreach (char c in e.Text)
            {
                if (!char.IsDigit(c) && !(c == '-' && Minimum < decimal.Zero))
                {
                    e.Handled = true;
                }
            }
        }

        private void ValueTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            ApplyValue();
        }

        private void ValueTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Up:
                    e.Handled = true;
                    Value = Value + Step;
                    break;
                case Key.Down:
                    e.Handled = true;
                    Value = Value - Step;
                    break;
                case Key.Return:
                    e.Handled = true;
                    ApplyValue();
                    break;
            }
        }

        private void ValueTextBox_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Each wheel event steps once, whatever the size of the delta.
            Value = e.Delta > 0 ? Value + Step : Value - Step;
            e.Handled = true;
        }

        private void IncrementButton_Click(object sender, RoutedEventArgs e)
        {
            Value = Value + Step;
        }

        private void DecrementButton_Click(object sender, RoutedEventArgs e)
        {
            Value = Value - Step;
        }
    }
}
