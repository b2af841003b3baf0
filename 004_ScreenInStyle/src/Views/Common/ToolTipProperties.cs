/*
 * Lets an element show one tooltip while enabled and another while disabled, through the attached
 * ToolTipForDisabled property. Setting it records the element's original tooltip text and
 * ShowOnDisabled value once, in two read-only attached properties. It then forces ShowOnDisabled
 * on and swaps ToolTip whenever IsEnabled changes. RestoreOriginalState writes the recorded values
 * back and clears the records.
 */
using System.Windows;
using System.Windows.Controls;

namespace ScreenInStyle.Views.Common
{
    public class ToolTipProperties
    {
        #region Constants/Readonly

        /// <summary>
        /// Holds the element's ShowOnDisabled value from before the first attach; null means
        /// nothing is recorded yet, which is why the type is bool?.
        /// </summary>
        private static readonly DependencyPropertyKey ToolTipShowOnDisabledOriginalPropertyKey =
            DependencyProperty.RegisterAttachedReadOnly("ToolTipShowOnDisabledOriginal", typeof(bool?),
                typeof(ToolTipProperties),
                new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty ToolTipShowOnDisabledOriginalProperty =
            ToolTipShowOnDisabledOriginalPropertyKey.DependencyProperty;

        /// <summary>
        /// Holds the tooltip text the element had before the first attach, which is shown whenever
        /// the element is enabled.
        /// </summary>
        private static readonly DependencyPropertyKey ToolTipForEnabledPropertyKey =
            DependencyProperty.RegisterAttachedReadOnly("ToolTipForEnabled", typeof(string),
                typeof(ToolTipProperties), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty ToolTipForEnabledProperty =
            ToolTipForEnabledPropertyKey.DependencyProperty;

        /// <summary>
        /// The default is an empty string, so the callback also runs when null is first set.
        /// </summary>
        public static DependencyProperty ToolTipForDisabledProperty = DependencyProperty.RegisterAttached(
            "ToolTipForDisabled",
            typeof(string),
            typeof(ToolTipProperties),
            new UIPropertyMetadata(string.Empty, OnDisabledToolTipChanged));

        #endregion

        #region Getters/Setters

        public static bool? GetToolTipShownOnDisabledOriginal(DependencyObject dependencyObject)
        {
            return (bool?)dependencyObject.GetValue(ToolTipShowOnDisabledOriginalProperty);
        }


        public static string GetToolTipForEnabled(DependencyObject dependencyObject)
        {
            return (string)dependencyObject.GetValue(ToolTipForEnabledProperty);
        }

        public static string GetToolTipForDisabled(DependencyObject dependencyObject)
        {
            return (string)dependencyObject.GetValue(ToolTipForDisabledProperty);
        }

        public static void SetToolTipForDisabled(DependencyObject dependencyObject, string value)
        {
            dependencyObject.SetValue(ToolTipForDisabledProperty, value);
        }

        #endregion

        #region Event Handlers/Callbacks

        public static void OnDisabledToolTipChanged(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs e)
        {
            if (dependencyObject is FrameworkElement element)
            {
                if (e.OldValue != e.NewValue)
                {
                    element.IsEnabledChanged += ElementIsEnabledChanged;

                    StoreOriginalState(element);

                    // Applies the right text at once, because IsEnabledChanged fires only on later
                    // changes.
                    element.ToolTip = element.IsEnabled ? GetToolTipForEnabled(element) : GetToolTipForDisabled(element);
                    // WPF hides tooltips on disabled elements by default, so without this the
                    // disabled text would never show.
                    element.SetValue(ToolTipService.ShowOnDisabledProperty, true);
                }
                else
                {
                    if (e.OldValue != null && e.NewValue == null)
                    {
                        element.IsEnabledChanged -= ElementIsEnabledChanged;

                        RestoreOriginalState(element);
                    }
                }
            }
        }

        private static void ElementIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is not FrameworkElement element) return;

            element.ToolTip = (bool)e.NewValue ? GetToolTipForEnabled(element) : GetToolTipForDisabled(element);
        }

        #endregion

        #region Methods

        private static void StoreOriginalState(FrameworkElement element)
        {
            // Recording only when nothing is stored keeps the first original value after
            // ShowOnDisabled has been forced to true.
            if (GetToolTipShownOnDisabledOriginal(element) == null)
            {
                element.SetValue(ToolTipShowOnDisabledOriginalPropertyKey,
                    element.GetValue(ToolTipService.ShowOnDisabledProperty));
            }

            if (GetToolTipForEnabled(element) == null)
            {
                // A non-string tooltip is kept only as its ToString text; with no tooltip, null is
                // stored, so this check runs again on the next call.
                element.SetValue(ToolTipForEnabledPropertyKey, element.ToolTip?.ToString());
            }
        }

        private static void RestoreOriginalState(FrameworkElement element)
        {
            // Falls back to false, the ToolTipService default, when nothing was recorded.
            element.SetValue(ToolTipService.ShowOnDisabledProperty,
                GetToolTipShownOnDisabledOriginal(element) ?? (object)false);
            element.ToolTip = GetToolTipForEnabled(element);
            // Clearing both records lets a later attach capture fresh originals.
            element.SetValue(ToolTipShowOnDisabledOriginalPropertyKey, null);
            element.SetValue(ToolTipForEnabledPropertyKey, null);
        }

        #endregion
    }
}
