using System;
using System.Windows;
using System.Windows.Interop;

namespace ScreenInStyle.Views
{
    /// <summary>
    /// The hidden window that receives the program's messages: a second instance's commands,
    /// hotkeys and the power, device and display notifications. MessageController finds it by its
    /// title.
    /// </summary>
    public class DummyWindow : Window
    {
        private IntPtr _hwnd;

        public IntPtr hwnd { get { return _hwnd; } }

        public DummyWindow()
        {
            Title = "DummyWindow";
            Width = 0;
            Height = 0;
            Left = -32000;
            Top = -32000;
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            ShowActivated = false;
            SourceInitialized += DummyWindow_SourceInitialized;
        }

        private void DummyWindow_SourceInitialized(object sender, EventArgs e)
        {
            _hwnd = new WindowInteropHelper(this).Handle;
            HwndSource.FromHwnd(_hwnd).AddHook(WndProc);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            App.appController.messageController.wndProc((uint)msg, (uint)wParam.ToInt64(), lParam.ToInt64());
            return IntPtr.Zero;
        }

        /// <summary>
        /// Registers the hotkeys of the current settings again.
        /// </summary>
        public void ResetRegisteredHotkey()
        {
            App.appController.hotkeyController.ResetRegisteredHotey();
        }
    }
}
