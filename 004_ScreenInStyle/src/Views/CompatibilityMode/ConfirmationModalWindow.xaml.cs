/*
 * Wraps the confirmation dialog in a container that is visible only while the question is open,
 * and returns the dialog's answer.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace ScreenInStyle.Views.CompatibilityMode
{
    public partial class ConfirmationModalWindow : UserControl
    {
        public ConfirmationModalWindow()
        {
            InitializeComponent();
        }

        public void CloseModalWindow()
        {
            // Completes the pending dialog with false, so an awaiting ShowModalWindow resumes and
            // returns false.
            _confirm.CloseDialog();
            Visibility = Visibility.Collapsed;
        }

        public async Task<bool> ShowModalWindow()
        {
            Visibility = Visibility.Visible;
            var confirm = await _confirm.OverlayConfirmationDialog();
            Visibility = Visibility.Collapsed;
            return confirm;
        }
    }
}
