/*
 * Shows a draggable dialog whose OK and close buttons raise OkCallback and NgCallback. The dialog
 * is its own data context and exposes IsJapanese, taken from the current culture, for bindings.
 * Every visibility change schedules a SetWindowPos call 100 ms later that keeps the dialog's
 * position and size and does not activate it.
 */
using ScreenInStyle.Win32;
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace ScreenInStyle.Views.Slicer
{
    public partial class OverlayDialog : Window
    {
        private const uint SWP_NOSIZE = 0x0001;
        private const uint SWP_NOMOVE = 0x0002;
        private const uint SWP_NOACTIVATE = 0x0010;

        public event EventHandler OkCallback;
        public event EventHandler NgCallback;

        public bool IsJapanese { get; private set; } = false;

        public OverlayDialog()
        {
            InitializeComponent();
            // The handle is read on the UI thread before Task.Run; IntPtr.Zero as the insert-after
            // handle is HWND_TOP in the Win32 API.
            Action bringsToBehind = () =>
            {
                var _whwnd = new WindowInteropHelper(this).Handle;
                Task.Run(async () =>
                {
                    await Task.Delay(100);
                    NativeMethods.SetWindowPos(_whwnd, IntPtr.Zero, 0, 0, 0, 0, SWP_NOACTIVATE | SWP_NOSIZE | SWP_NOMOVE);
                });
            };

            this.IsVisibleChanged += (o, e) =>
            {
                bringsToBehind();
            };

            // IsJapanese is true only when the current culture's two-letter language name is "ja".
            IsJapanese = CultureInfo.CurrentCulture.TwoLetterISOLanguageName == "ja";
            this.DataContext = this;
        }

        /// <summary>
        /// DragMove lets the dialog be moved by pressing the left button anywhere in the window.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            OkCallback?.Invoke(this, null);
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            NgCallback?.Invoke(this, null);
        }
    }
}
