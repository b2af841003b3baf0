/*
 * Numeric input box with step buttons: text typed or pasted into ValueTextBox is checked before
 * the box accepts it, and arrow keys, the mouse wheel and the buttons move Value by Step within
 * Minimum and Maximum. Typed text is committed on Return or loss of focus through ApplyValue,
 * which handles out-of-range numbers according to OutOfRangePolicy. Value is a dependency
 * property, and its changes are reported through the ValueChanged event.
 */
using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Controls.Primitives;

namespace ScreenInStyle.Views.Controls
{
    public enum OutOfRangePolicy
    {
        Threshold,   // 超過したときに閾値に合わせる
        RestoreLast  // 超過したときに直前の値に戻す
    }

    public partial class SisSlider : UserControl
    {
        /// <summary>
        /// Changes from any source, including bindings that bypass the Value setter, go through
        /// OnValueChanged.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(decimal), typeof(SisSlider), new PropertyMetadata(decimal.Zero, OnValueChanged));

        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(SisSlider), new PropertyMetadata(false));

        public event EventHandler<decimal> ValueChanged;

        public decimal Value
        {
            get { return (decimal)GetValue(ValueProperty); }
            set
            {
                // Only assignments through this property are range-checked; with Minimum 0 and
                // Maximum 10, setting 11 throws and Value stays unchanged.
                if (value < Minimum || value > Maximum)
                {
                    throw new ArgumentOutOfRangeException("Value");
                }

                SetValue(ValueProperty, value);
            }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public decimal Minimum { get; set; }
        public decimal Maximum { get; set; } = decimal.MaxValue;                // 最大上限なし
        public OutOfRangePolicy OutOfRangePolicy { get; set; } = OutOfRangePolicy.RestoreLast;
        public decimal Step { get; set; } = decimal.One;                        // 1 刻み
        public bool DecimalPlaces { get; set; }                                 // 小数点の無効/有効

        public SisSlider()
        {
            InitializeComponent();
        }

        private static void OnValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var slider = obj as SisSlider;

            if (slider != null)
            {
                slider.ValueChanged?.Invoke(slider, (decimal)e.NewValue);
            }
        }

        /// <summary>
        /// Adds Step, or the given step, without passing Maximum: with Value 8.5, Step 1 and
        /// Maximum 9, 9.5 is not below 9, so Value becomes 9.
        /// </summary>
        private void Increment(decimal? inc_step = null)
        {
            var step = inc_step ?? Step;

            if (Value + step < Maximum)
            {
                Value = Value + step;
            }
            else
            {
                Value = Maximum;
            }
        }

        /// <summary>
        /// Mirror of Increment: with Value 0.5, Step 1 and Minimum 0, -0.5 is not above 0, so Value
        /// becomes 0.
        /// </summary>
        private void Decrement(decimal? dec_step = null)
        {
            var step = dec_step ?? Step;

            if (Value - step > Minimum)
            {
                Value = Value - step;
            }
            else
            {
                Value = Minimum;
            }
        }

        private void ApplyValue()
        {
            // An emptied box is first refilled from the binding source, so clearing the text and
            // leaving the box keeps the current value.
            if (ValueTextBox.Text == string.Empty)
            {
                var bindExpr = BindingOperations.GetBindingExpression(ValueTextBox, TextBox.TextProperty);
                bindExpr?.UpdateTarget();
            }

            // An empty append validates the text as it stands; unparsable or non-integer text
            // stays in the box and the source is not updated.
            if (!IsValidContent(string.Empty, out var value))
            {
                return;
            }

            if (value < Minimum || value > Maximum)
            {
                switch (OutOfRangePolicy)
                {
                    case OutOfRangePolicy.Threshold:
                        // Threshold clamps to the nearer limit: with Minimum 0 and Maximum 100,
                        // 150 becomes 100 and is pushed to the source.
                        ValueTextBox.Text = Math.Min(Math.Max(value, Minimum), Maximum).ToString();
                        var bindExpr = BindingOperations.GetBindingExpression(ValueTextBox, TextBox.TextProperty);
                        bindExpr?.UpdateSource();
                        break;
                    case OutOfRangePolicy.RestoreLast:
                        var bindExpr2 = BindingOperations.GetBindingExpression(ValueTextBox, TextBox.TextProperty);
                        // RestoreLast discards the typed number by reloading the text from the
                        // binding source.
                        bindExpr2?.UpdateTarget();
                        break;
                }
            }
            else
            {
                var bindExpr = BindingOperations.GetBindingExpression(ValueTextBox, TextBox.TextProperty);
                bindExpr?.UpdateSource();
            }
        }

        /// <summary>
        /// Checks what the box would hold once append is inserted, and outputs the parsed number,
        /// or 0 when the text is only a partial entry.
        /// </summary>
        private bool IsValidContent(string append, out decimal value)
        {
            value = default;

            // 最小値が 0 以上で '-' が入っている。
            if (Minimum >= decimal.Zero && append.Contains("-"))
            {
                return false;
            }

            // 小数点が無効で '.' が入っている。
            if (!DecimalPlaces && append.Contains("."))
            {
                return false;
            }

            // 入力テキストのトークンを検査。
            var content = ValueTextBox.Text;
            // With no selection, append goes in at the caret; otherwise it replaces the selection,
            // so text 123 with the 2 selected and append 9 gives 193.
            if (ValueTextBox.SelectionLength == 0)
            {
                content = content.Insert(ValueTextBox.CaretIndex, append);
            }
            else
            {
                content = content.Remove(ValueTextBox.SelectionStart, ValueTextBox.SelectionLength);
                content = content.Insert(ValueTextBox.SelectionStart, append);
            }

            // 数値に変換できる。
            if (decimal.TryParse(content, out value))
            {
                // 小数点が有効または小数点なし。
                return DecimalPlaces || value == decimal.Truncate(value);
            }
            else if ((DecimalPlaces && content == ".") || content == "-")
            {
                // A lone minus sign, or a lone point when decimals are on, does not parse but is
                // accepted so the user can keep typing.
                return true;
            }
            return false;
        }

        private void ValueTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled drops the keystroke, so rejected characters do not reach
            // the box.
            e.Handled = !IsValidContent(e.Text, out _);
        }

        private void ValueTextBox_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.Paste)
            {
                // Pasted text is checked as a whole by the same rule as typing, and an invalid
                // paste is cancelled entirely.
                e.Handled = !IsValidContent(Clipboard.GetText(), out _);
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
                    Increment();
                    break;
                case Key.Down:
                    e.Handled = true;
                    Decrement();
                    break;
                case Key.Return:
                    e.Handled = true;
                    ApplyValue();
                    break;
            }

            if (e.Handled)
            {
                // A handled key may have changed Value, so command CanExecute states are asked to
                // be re-evaluated.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        private void ValueTextBox_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Moves one Step per wheel event whatever the size of the delta; a zero delta does
            // nothing.
            if (e.Delta > 0)
            {
                Increment();
                e.Handled = true;
            }
            else if (e.Delta < 0)
            {
                Decrement();
                e.Handled = true;
            }

            if (e.Handled)
            {
                CommandManager.InvalidateRequerySuggested();
            }
        }

        private void DecrementButton_Click(object sender, RoutedEventArgs e)
        {
            Decrement();
        }

        private void IncrementButton_Click(object sender, RoutedEventArgs e)
        {
            Increment();
        }
    }
}
