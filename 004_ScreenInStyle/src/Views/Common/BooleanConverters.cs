/*
 * Two ready-made converters: one turns true into Visible and false into Collapsed, the other turns
 * each bool into its negation.
 */
using System.Windows;

namespace ScreenInStyle.Views.Common
{
    public sealed class BooleanToVisibilityConverter : BooleanConverter<Visibility>
    {
        public BooleanToVisibilityConverter()
            : base(Visibility.Visible, Visibility.Collapsed)
        {

        }
    }

    public sealed class BooleanInverter : BooleanConverter<bool>
    {
        public BooleanInverter()
            : base(false, true)
        {

        }
    }
}
