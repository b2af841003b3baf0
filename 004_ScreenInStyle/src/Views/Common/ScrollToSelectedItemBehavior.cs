/*
 * An attached boolean property that makes a ListView scroll each newly selected item into view
 * when set to true. Setting it true subscribes one shared static handler to SelectionChanged, and
 * setting it false unsubscribes it. On any other element the value is stored but has no effect.
 */
using System.Windows;
using System.Windows.Controls;

namespace ScreenInStyle.Views.Common
{
    internal class ScrollToSelectedItemBehavior
    {
        #region 매개 변수

        public static readonly DependencyProperty ScrollToSelectedItemProperty =
            DependencyProperty.RegisterAttached("ScrollToSelectedItem", typeof(bool), typeof(ScrollToSelectedItemBehavior), new PropertyMetadata(false, OnValueChanged));

        #endregion

        #region Getters/Setters

        public static bool GetScrollToSelectedItem(DependencyObject obj)
        {
            return (bool)obj.GetValue(ScrollToSelectedItemProperty);
        }

        public static void SetScrollToSelectedItem(DependencyObject obj, bool value)
        {
            obj.SetValue(ScrollToSelectedItemProperty, value);
        }

        #endregion

        #region Event Handlers/Callbacks

        /// <summary>
        /// Only real value changes reach this callback, so the default false never subscribes and
        /// setting true twice adds no second handler.
        /// </summary>
        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not ListView item)
                return;

            if ((bool)e.NewValue)
                item.SelectionChanged += OnSelectionChanged;
            else
                item.SelectionChanged -= OnSelectionChanged;
        }

        private static void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection, such as after clearing, leaves the scroll position as it is.
            if (sender is ListView item && item.SelectedItem != null)
            {
                item.ScrollIntoView(item.SelectedItem);
            }
        }

        #endregion
    }
}
