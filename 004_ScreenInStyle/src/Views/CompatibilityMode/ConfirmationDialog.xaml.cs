/*
 * Shows an overlay and exposes the user's answer as an awaitable bool: OverlayConfirmationDialog
 * makes it visible and returns a task that OK completes with true, and Cancel or CloseDialog
 * completes with false.
 */
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;

namespace ScreenInStyle.Views.CompatibilityMode
{
    public partial class ConfirmationDialog : UserControl
    {
        private TaskCompletionSource<bool> _tcs;

        public ConfirmationDialog()
        {
            InitializeComponent();
            _tcs = new TaskCompletionSource<bool>();
        }

        public async Task<bool> OverlayConfirmationDialog()
        {
            Visibility = Visibility.Visible;
            // Each showing gets a fresh completion source, because a completed one cannot be set
            // again.
            _tcs = new TaskCompletionSource<bool>();
            return await _tcs.Task;
        }

        public void CloseDialog()
        {
            Visibility = Visibility.Collapsed;
            // TrySetResult does nothing once the task has completed, so closing after a button
            // click keeps the earlier answer.
            _tcs.TrySetResult(false);
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Collapsed;
            _tcs.TrySetResult(true);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Collapsed;
            _tcs.TrySetResult(false);
        }
    }
}
