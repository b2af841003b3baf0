/*
 * Opens at most one monitor firmware update wizard window at a time for a product code, on the UI
 * thread. Start picks the first known product when none is given, builds the dialog through the
 * dispatcher and closes the main window once the wizard is shown. isWizardOpening_ covers the gap
 * between the request and the dispatched callback, so a second Start in that gap is rejected.
 * window_ is cleared either by the window's Closed event or by Dismiss.
 */
using ScreenInStyle.Views;
using ScreenInStyle.Views.Common;
using ScreenInStyleCommon.FirmwareUpdate;
using System.Linq;
using System.Windows;
using ScreenInStyleCommon.UI.Common;


namespace ScreenInStyle.Models.FirmwareUpdate
{
    /// <summary>
    /// Wizard window lifecycle management for monitor firmware updates.
    /// </summary>
    /// <remarks>
    /// Owns the open wizard <see cref="Window"/>. Handles single-instance
    /// policy and UI-thread marshalling for open/close/activate operations.
    /// </remarks>
    public class MonitorFirmwareUpdateWizardManager : IMonitorFirmwareUpdateWizardManager
    {
        /// <summary>
        /// True from the moment Start queues the dialog until that window closes, even while
        /// window_ is still null.
        /// </summary>
        public bool IsWizardActive => isWizardOpening_ || window_ is not null;

        public void Start() {
            var productCode = App.appController.firmwareUpdateService
                .GetProductStates().FirstOrDefault()?.ProductCode;

            // With no product states or a blank code, Start does nothing.
            if (string.IsNullOrWhiteSpace(productCode)) return;

            Start(productCode);
        }

        public void Start(string productCode) {
            if (IsWizardActive) return;
            if (string.IsNullOrWhiteSpace(productCode)) return;

            // Set before dispatching so a repeated Start, made before the queued callback runs,
            // sees the wizard as active and returns.
            isWizardOpening_ = true;
            dispatcher_.DispatchAsync(() => {
                try {
                    var window = new MonitorFirmwareUpdateWizardDialog(
                        App.appController.firmwareUpdateService, this, productCode);

                    window.Closed += (_, __) => {
                        // Clears the field only if it still points at this window, so a stale
                        // Closed event cannot wipe out a newer wizard.
                        if (ReferenceEquals(window_, window)) window_ = null;
                    };

                    window_ = window;
                    window.Show();
                    window.PlaceCenter();

                    // The main window is closed only after the wizard has been shown.
                    if (App.appController.windowController.isMainWindowVisible()) {
                        App.appController.windowController.closeMainWindow();
                    }

                }
                finally {
                    // Reset in finally so that a throwing constructor or Show cannot leave
                    // IsWizardActive stuck at true.
                    isWizardOpening_ = false;
                }
            });
        }

        public void Dismiss() {
            if (!IsWizardActive) return;

            dispatcher_.DispatchAsync(() => {
                window_?.CloseFromWizardManager();
                window_ = null;
            });
        }

        public void ActivateWizard() {
            dispatcher_.DispatchAsync(() => {
                window_?.Activate();
            });
        }

        #region private members

        /// <summary>
        /// Captures Application.Current's dispatcher when the manager is constructed, so a WPF
        /// Application must already exist.
        /// </summary>
        private IDispatcherAdapter dispatcher_ = new WpfDispatcherAdapter(System.Windows.Application.Current.Dispatcher);

        private MonitorFirmwareUpdateWizardDialog? window_;

        private bool isWizardOpening_;

        #endregion Private Members
    }
}
