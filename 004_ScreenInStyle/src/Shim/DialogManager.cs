/*
 * Wraps one ConfirmationModalWindow behind IDialogManager, so callers can show and close that
 * confirmation dialog through the interface. Both methods work on the window passed to the
 * constructor.
 */
using ScreenInStyle.Views.CompatibilityMode;
using System.Threading.Tasks;

namespace ScreenInStyle.Shim
{
    public interface IDialogManager
    {
        Task<bool> ShowDialogAsync();
        void CloseDialog();
    }

    public class DialogManager : IDialogManager
    {
        ConfirmationModalWindow _confirmModal;
        public DialogManager(ConfirmationModalWindow confirmModal)
        {
            _confirmModal = confirmModal;
        }

        /// <summary>
        /// Awaits the window's ShowModalWindow and hands back its bool result unchanged.
        /// </summary>
        public async Task<bool> ShowDialogAsync()
        {
            return await _confirmModal.ShowModalWindow();
        }

        /// <summary>
        /// Closes the same window instance that ShowDialogAsync opened.
        /// </summary>
        public void CloseDialog()
        {
            _confirmModal.CloseModalWindow();
        }
    }
}
