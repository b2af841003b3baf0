/*
 * Shows a window centred on the mouse cursor while shaking is reported, keeps it following the
 * cursor, and hides it once a one-shot delay timer runs out after shaking stops. UpdateCursorState
 * is the entry point and restarts the timer on each shaking update. Timer_Elapsed hides the window
 * on the UI thread. OnSourceInitialized sets the window's native styles once its handle exists.
 */
using ScreenInStyle.Views.Common;
using ScreenInStyle.Win32;
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Interop;

namespace ScreenInStyle.Views
{
    /// <summary>
    /// MPULocatorWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MPULocatorWindow : Window
    {
        /// <summary>
        /// Index and bit values for GetWindowLongPtr and SetWindowLongPtr.
        /// </summary>
        private const int GWL_STYLE = -16;
        private const int GWL_EXSTYLE = -20;
        private const int WS_SYSMENU = 0x00080000;
        private const int WS_EX_TOPMOST = 0x00000008;
        private const int WS_EX_TOOLWINDOW = 0x00000080;
        private const int WS_EX_NOACTIVATE = 0x08000000;

        /// マウスカーソル位置を知らせる丸い窓
        /// 揺すってる間、カーソルの後を追いかける
        /// 揺すりが終わっても一定時間は画面に表示されている
        /// リサイズしない
        private readonly System.Timers.Timer hideDelayTimer;

        public MPULocatorWindow(double hideDelayMsec)
        {
            InitializeComponent();

            this.hideDelayTimer = new System.Timers.Timer(hideDelayMsec);
            // With AutoReset off, the timer fires once per start. Enabled stays true until then,
            // which lets UpdateCursorState keep moving the window during the hide delay.
            hideDelayTimer.AutoReset = false;
            hideDelayTimer.Elapsed += Timer_Elapsed;
        }

        /// <summary>
        /// 揺すり状態でのウィンドウの位置と表示状態を更新する。
        /// </summary>
        /// <param name="cursorPosition">マウスカーソル位置（物理座標）</param>
        /// <param name="shaking">揺すり中かどうか</param>
        /// <remarks>揺すり動作が終わっても一定時間は表示が残る</remarks>
        public void UpdateCursorState(System.Drawing.Point cursorPosition, bool shaking)
        {
            // 非表示に戻すまでの猶予処理が残っているなら動く
            if (shaking || hideDelayTimer.Enabled)
            {
                // 重心がマウスカーソル位置になるように移動
                var myRect = this.GetWindowRectInPhysicalCoordinate();
                // Cursor (500,300) with a 100×100 window gives top-left (450,250). Odd sizes round
                // down by integer division.
                this.SetWindowLocationInPhysicalCoordinateNoResize(new System.Drawing.Point(cursorPosition.X - myRect.Width / 2, cursorPosition.Y - myRect.Height / 2));
            }

            // 揺すりで表示
            // 非表示に戻すまでの猶予時間はやり直す
            if (shaking)
            {
                this.Show();
                ResetTimer();
            }
        }

        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Without a SynchronizingObject, System.Timers raises Elapsed on a thread-pool thread,
            // so Hide must be sent to the window's dispatcher.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.Hide();
            }));
        }

        private void ResetTimer()
        {
            // Stopping before starting restarts the countdown from the full interval.
            this.hideDelayTimer.Stop();
            this.hideDelayTimer.Start();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The native handle exists only from this point on, so style changes can't happen in
            // the constructor.
            var hwnd = new WindowInteropHelper(this).Handle;

            // ウィンドウメニューを持たせない
            var current_ws2 = NativeMethods.GetWindowLongPtr(hwnd, GWL_STYLE).ToInt32();
            var new_ws2 = (current_ws2 & ~WS_SYSMENU);
            NativeMethods.SetWindowLongPtr(hwnd, GWL_STYLE, new IntPtr(new_ws2));


            var current_wex = NativeMethods.GetWindowLongPtr(hwnd, GWL_EXSTYLE).ToInt32();
            // A tool window gets no taskbar button. NOACTIVATE keeps focus in the application the
            // user is working in.
            var new_wex = (current_wex | WS_EX_TOPMOST | WS_EX_TOOLWINDOW | WS_EX_NOACTIVATE);
            // 最前面に表示し、アクティブにならないようにする
            NativeMethods.SetWindowLongPtr(hwnd, GWL_EXSTYLE, new IntPtr(new_wex));
        }
    }
}
