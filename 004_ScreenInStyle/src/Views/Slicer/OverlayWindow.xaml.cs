/*
 * Shows a slicer layout as an overlay over a screen's working area, serving as a preview that
 * callers show, highlight, hide and close through IPreviewScreen. When the native window is
 * created, it loses its system menu and gets a one-pixel DWM blur region with a transparent
 * background. It is also made non-activating unless clicks close it, and a hook answers
 * WM_MOUSEACTIVATE with MA_NOACTIVATE. The Closing handler cancels every close, so the window is
 * only hidden until ClosePreview detaches that handler.
 */
using ScreenInStyle.Models.Slicer;
using ScreenInStyle.Views.Common;
using ScreenInStyle.Win32;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using Forms = System.Windows.Forms;

namespace ScreenInStyle.Views.Slicer
{
    public struct OverlayOptions
    {
        public bool CloseOnClick { get; set; }
        public bool Topmost { get; set; }
    }

    /// <summary>
    /// OverlayWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class OverlayWindow : System.Windows.Window, IPreviewScreen
    {
        private readonly OverlayOptions options;
        /// <summary>
        /// Set by the first ShowPreview and never reset; it only matters until the window has
        /// loaded.
        /// </summary>
        private bool showQueued = false;

        public OverlayWindow(OverlayOptions options)
        {
            InitializeComponent();

            this.options = options;
            Topmost = options.Topmost;

            PreviewMouseLeftButtonDown += OverlayWindow_PreviewMouseLeftButtonDown;
            SourceInitialized += OverlayWindow_SourceInitialized;
            Closing += OverlayWindow_Closing;
        }

        public void SetLayout(SlicerScreen layout)
        {
            Overlay.SetLayout(layout);

            Forms.Screen screen = layout.Screen;
            Rectangle workingArea = screen.WorkingArea;

            // Places the window over the working area given in physical pixels, not WPF
            // device-independent units.
            this.SetWindowLocationInPhysicalCoordinate(workingArea);
        }

        public void HighlightPosition(System.Drawing.Point pt)
        {
            Dispatcher.Invoke(() =>
            {
                Overlay.ActivateRegion(pt);
            });
        }

        public void ClearHighlight()
        {
            Dispatcher.Invoke(() =>
            {
                Overlay.ResetActivation();
            });
        }

        public void ShowPreview()
        {
            Dispatcher.Invoke(() =>
            {
                // Skips the call if the window is visible, or if a Show was already issued before
                // loading finished, so repeated calls during startup do not stack up.
                if (IsVisible || (showQueued && !IsLoaded))
                {
                    return;
                }
                showQueued = true;

                Show();
            });
        }

        public void HidePreview()
        {
            // Reads IsVisible on the UI thread, so the caller may be on any thread.
            if (!Dispatcher.Invoke(() => IsVisible))
            {
                return;
            }

            ClearHighlight();

            // The highlight is cleared synchronously; the Hide is posted about 10 ms later from a
            // pool task, so this method returns without waiting for it.
            _ = Task.Run(async () =>
            {
                await Task.Delay(10);

                await Dispatcher.BeginInvoke(new Action(Hide));
            });
        }

        public void ClosePreview()
        {
            if (IsLoaded)
            {
                // Without detaching first, OverlayWindow_Closing would cancel this Close; an
                // unloaded window is left as is.
                Closing -= OverlayWindow_Closing;
                Close();
            }
        }

        private void OverlayWindow_SourceInitialized(object sender, EventArgs e)
        {
            const int GWL_STYLE = -16;
            const int WS_SYSMENU = 0x00080000;
            const int WS_EX_NOACTIVATE = 0x08000000;

            IntPtr hwnd = new WindowInteropHelper(this).Handle;

            // WS_SYSMENU を除外する
            IntPtr style = NativeMethods.GetWindowLongPtr(hwnd, GWL_STYLE);
            int newStyle = style.ToInt32();
            // Clears only the WS_SYSMENU bit and keeps the other style bits.
            newStyle &= ~WS_SYSMENU;

            NativeMethods.SetWindowLongPtr(hwnd, GWL_STYLE, new IntPtr(newStyle));

            // The extended style is added only when clicks do not close the overlay.
            if (!options.CloseOnClick)
            {
                // WS_EX_NOACTIVATE を追加してアクティブにならないようにする
                IntPtr curExStyle = NativeMethods.GetWindowLongPtr(hwnd, NativeConstants.GWL_EXSTYLE);
                int newExStyle2 = curExStyle.ToInt32() | WS_EX_NOACTIVATE;
                NativeMethods.SetWindowLongPtr(hwnd, NativeConstants.GWL_EXSTYLE, new IntPtr(newExStyle2));
            }

            // With a 3840-pixel-wide virtual screen, Xpos is -3848, so the region spans x -3848 to
            // -3847 and y 0 to 1, which is one pixel far left of the window.
            int Xpos = -Forms.SystemInformation.VirtualScreen.Width - 8;

            // 表示領域をわずかにして、コンテンツの表示領域を最小限にする
            using (var hrgn = new Win32.Helpers.Hrgn(Xpos, 0, Xpos + 1, 1))
            {
                var dwmBlurBehind = new DWM_BLURBEHIND
                {
                    dwFlags = DwmBlurBehind.Enable | DwmBlurBehind.BlurRegion,
                    fEnable = true,
                    hRgnBlur = hrgn.Handle,
                    fTransitionOnMaximized = false,
                };

                _ = NativeMethods.DwmEnableBlurBehindWindow(hwnd, ref dwmBlurBehind);

                var hw = HwndSource.FromHwnd(hwnd);
                // The transparent background lets the composited content show only where the
                // overlay draws.
                hw.CompositionTarget.BackgroundColor = Colors.Transparent;
            }


            HwndSource.FromHwnd(hwnd).AddHook(WndProc);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            const int WM_MOUSEACTIVATE = 0x0021;
            const int MA_NOACTIVATE = 0x0003;

            if (msg == WM_MOUSEACTIVATE)
            {
                // Marking the message handled stops default processing, so mouse clicks never
                // activate this window.
                handled = true;
                return new IntPtr(MA_NOACTIVATE);
            }

            return IntPtr.Zero;
        }

        private void OverlayWindow_Closing(object sender, CancelEventArgs e)
        {
            // Turns every close request into a no-op; ClosePreview is the path that really closes.
            e.Cancel = true;
        }

        private void OverlayWindow_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (options.CloseOnClick)
            {
                HidePreview();

                // Hiding replaces closing here, and the click is consumed so it goes no further in
                // WPF routing.
                e.Handled = true;
            }
        }

        bool IPreviewScreen.IsVisible => IsVisible;
    }
}
