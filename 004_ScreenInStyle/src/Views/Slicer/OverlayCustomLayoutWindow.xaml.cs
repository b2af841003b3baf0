/*
 * Runs a WPF overlay that covers one screen's working area and lets the user edit a grid layout
 * with the mouse. A left click on an editable point starts dragging a divider, and a left click
 * elsewhere adds a divide line. A right click flips the orientation and tries to remove a line.
 * The divide-bar point and orientation arrive through SetDevideBar, and the mouse handlers turn
 * that point into working-area-relative coordinates. Every successful edit writes the GridLayout
 * back and calls SetLayout to redraw and reposition. Show and hide requests are marshalled to the
 * dispatcher and also drive the attached OverlayDialog.
 */
using ScreenInStyle.Models.Common;
using ScreenInStyle.Models.Slicer;
using ScreenInStyle.Views.Common;
using ScreenInStyle.Win32;
using ScreenInStyle.Win32.Helpers;
using System;
using System.ComponentModel;
using Point = System.Drawing.Point;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace ScreenInStyle.Views.Slicer
{
    public partial class OverlayCustomLayoutWindow : System.Windows.Window, IPreviewScreenCutromLayoutEdit
    {
        /// <summary>
        /// GWL_STYLE and WS_SYSMENU are used once the window handle exists, to strip the
        /// system-menu bit from the window style.
        /// </summary>
        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x00080000;
        /// <summary>
        /// When WndProc answers WM_MOUSEACTIVATE with MA_NOACTIVATE, a click on the overlay does
        /// not activate it.
        /// </summary>
        private const int WM_MOUSEACTIVATE = 0x0021;
        private const int MA_NOACTIVATE = 3;

        public event EventHandler HidePreviewCallback;
        private readonly OverlayCustomLayoutOptions options;
        /// <summary>
        /// Set by the first ShowPreview and never cleared; together with IsLoaded it skips repeated
        /// show requests made before the window has loaded.
        /// </summary>
        private bool showQueued;
        private SlicerScreenCustomLayoutEdit customLayout;
        /// <summary>
        /// Last divide-bar position from SetDevideBar, in screen coordinates; with a working area
        /// whose Left is 1920, a point.X of 2020 becomes 100 in the mouse handlers.
        /// </summary>
        private Point point;
        private bool isHorizontal;
        /// <summary>
        /// True while a divider drag is in progress: set on a left press that starts a drag, and
        /// cleared on left release, on a move with the button up, and when ShowPreview shows the
        /// dialog.
        /// </summary>
        private bool grabLine;
        private CustomLayoutUtility.DragInfo dragInfo;
        public OverlayDialog Dialog;

        bool IPreviewScreenCutromLayoutEdit.IsVisible => IsVisible;

        public OverlayCustomLayoutWindow(OverlayCustomLayoutOptions options)
        {
            InitializeComponent();
            this.options = options;
            Topmost = options.Topmost;
            this.PreviewMouseLeftButtonDown += OverlayWindow_PreviewMouseLeftButtonDown;
            this.MouseMove += OverlayCustomLayoutWindow_MouseMove;
            this.PreviewMouseLeftButtonUp += OverlayCustomLayoutWindow_PreviewMouseLeftButtonUp;
            this.PreviewMouseRightButtonDown += OverlayCustomLayoutWindow_PreviewMouseRightButtonDown;
            SourceInitialized += OverlayWindow_SourceInitialized;
            Closing += OverlayWindow_Closing;
        }

        /// <summary>
        /// Called at start-up and again after every edit; it pushes the layout into the edit
        /// control and moves the window onto the layout's screen working area.
        /// </summary>
        public void SetLayout(SlicerScreenCustomLayoutEdit layout)
        {
            customLayout = layout;
            OverlayCustomLayoutEdit.SetLayout(layout);
            var pos = layout.Screen.WorkingArea;
            this.SetWindowLocationInPhysicalCoordinate(pos);
        }

        /// <summary>
        /// The fields are written on the calling thread and only the drawing is marshalled;
        /// grabLine is passed along so the control can draw the current drag state.
        /// </summary>
        public void SetDevideBar(Point point, bool isHorizontal)
        {
            this.point = point;
            this.isHorizontal = isHorizontal;

            Dispatcher.Invoke(() =>
            {
                OverlayCustomLayoutEdit.SetDevideBar(point, isHorizontal, grabLine);
            });
        }

        public void HighlightPosition(Point pt)
        {
            Dispatcher.Invoke(() =>
            {
                OverlayCustomLayoutEdit.ActivateRegion(pt);
            });
        }

        public void ClearHighlight()
        {
            Dispatcher.Invoke(() =>
            {
                OverlayCustomLayoutEdit.ResetActivation();
            });
        }

        public void ShowPreview()
        {
            Dispatcher.Invoke(() =>
            {
                // Returns if the window is already visible, or if a show was already requested
                // while the window is still unloaded, so Show is not called twice.
                if (IsVisible || (showQueued && !IsLoaded))
                {
                    return;
                }

                showQueued = true;
                Show();
                if (this.Dialog != null && customLayout != null)
                {
                    var pos = customLayout.Screen.WorkingArea;
                    // The dialog is first moved to the top-left of the same working area and then
                    // centred by PlaceCenter.
                    Dialog.SetWindowLocationInPhysicalCoordinateNoResize(new System.Drawing.Point(pos.X, pos.Y));
                    Dialog.PlaceCenter();
                    Dialog.Show();
                    grabLine = false;
                }
            });
        }

        public void HidePreview()
        {
            // IsVisible is read through the dispatcher, so HidePreview can be called from a thread
            // other than the UI thread.
            if (!Dispatcher.Invoke(() => IsVisible))
            {
                return;
            }

            ClearHighlight();
            // After 10 ms, Hide and then the dialog's Hide are queued and awaited in order;
            // HidePreviewCallback runs afterwards on a thread-pool thread, not on the UI thread.
            Task.Run(async () =>
            {
                await Task.Delay(10);
                await Dispatcher.BeginInvoke(new Action(Hide));
                await Dispatcher.BeginInvoke(new Action(() =>
                {
                    Dialog?.Hide();
                }));
                this.HidePreviewCallback?.Invoke(this, null);
            });
        }

        /// <summary>
        /// The Closing handler must be removed first, because OverlayWindow_Closing cancels every
        /// close and Close would otherwise do nothing; nothing happens if the window never loaded.
        /// </summary>
        public void ClosePreview()
        {
            if (IsLoaded)
            {
                Closing -= OverlayWindow_Closing;
                Close();
                Dialog?.Close();
                OverlayCustomLayoutEdit.CloseEditScreen();
            }
        }

        /// <summary>
        /// Once the handle exists, this handler removes WS_SYSMENU, enables DWM blur-behind, makes
        /// the composition background transparent and installs WndProc. The blur region is a 1×1
        /// region at x = -(virtual width) - 8; a 3840-wide virtual screen gives -3848 to -3847.
        /// </summary>
        private void OverlayWindow_SourceInitialized(object sender, EventArgs e)
        {
            var hwnd = new WindowInteropHelper(this).Handle;
            var extendedStyle = NativeMethods.GetWindowLongPtr(hwnd, GWL_STYLE);
            var newExtendedStyle = new IntPtr(extendedStyle.ToInt32() & ~WS_SYSMENU);
            NativeMethods.SetWindowLongPtr(hwnd, GWL_STYLE, newExtendedStyle);
            var size = System.Windows.Forms.SystemInformation.VirtualScreen;
            var xPos = -(size.Width) - 8;

            using (var region = new Hrgn(xPos, 0, xPos + 1, 1))
            {
                var bb = new DWM_BLURBEHIND();
                bb.dwFlags = DwmBlurBehind.Enable | DwmBlurBehind.BlurRegion;
                bb.fEnable = true;
                bb.hRgnBlur = region.Handle;
                bb.fTransitionOnMaximized = false;
                NativeMethods.DwmEnableBlurBehindWindow(hwnd, ref bb);
                var source = HwndSource.FromHwnd(hwnd);
                source.CompositionTarget.BackgroundColor = System.Windows.Media.Colors.Transparent;
            }
            HwndSource.FromHwnd(hwnd).AddHook(WndProc);
        }

        /// <summary>
        /// Only WM_MOUSEACTIVATE is marked handled; every other message is left to WPF's default
        /// processing.
        /// </summary>
        private nint WndProc(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled)
        {
            if (msg == WM_MOUSEACTIVATE)
            {
                handled = true;
                return new IntPtr(MA_NOACTIVATE);
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Every close request is cancelled except the one issued by ClosePreview.
        /// </summary>
        private void OverlayWindow_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
        }

        /// <summary>
        /// The stored divide-bar point is converted to working-area coordinates. An editable point
        /// starts a drag through StartDrag; otherwise AddDivideLine tries to add a line in the
        /// current orientation, and the changed layout is written back only on success.
        /// </summary>
        private void OverlayWindow_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var physicalPt = new System.Drawing.Point(point.X - customLayout.Screen.WorkingArea.Left, point.Y - customLayout.Screen.WorkingArea.Top);
            var lay = (GridLayout)customLayout.Layout;
            if (CustomLayoutUtility.isEditablePoint(ref lay, customLayout.Screen.WorkingArea.Width, customLayout.Screen.WorkingArea.Height, physicalPt.X, physicalPt.Y))
            {
                var newDrag = CustomLayoutUtility.StartDrag(lay, customLayout.Screen.WorkingArea.Width, customLayout.Screen.WorkingArea.Height, physicalPt.X, physicalPt.Y);
                if (newDrag.HasValue)
                {
                    grabLine = true;
                    dragInfo = newDrag.Value;
                }
            }
            else
            {
                if (CustomLayoutUtility.AddDivideLine(ref lay, customLayout.Screen.WorkingArea.Width, customLayout.Screen.WorkingArea.Height, physicalPt.X, physicalPt.Y, isHorizontal))
                {
                    // 再描画
                    customLayout.Layout = lay;
                    SetLayout(customLayout);
                }
            }
        }

        /// <summary>
        /// The cursor position comes from WinForms in screen coordinates and is handed to
        /// RefreshMousePoint before the button state is checked, so hover tracking continues when
        /// no drag is active.
        /// </summary>
        private void OverlayCustomLayoutWindow_MouseMove(object sender, MouseEventArgs e)
        {
            var mouse = System.Windows.Forms.Control.MousePosition;
            customLayout.RefreshMousePoint(mouse, isHorizontal);

            // A move with the left button up ends any drag, even if the button-up event was
            // missed.
            if (e.MouseDevice.LeftButton == MouseButtonState.Released)
            {
                grabLine = false;
                return;
            }

            if (grabLine)
            {
                var physicalPt = new System.Drawing.Point(point.X - customLayout.Screen.WorkingArea.Left, point.Y - customLayout.Screen.WorkingArea.Top);
                var lay = (GridLayout)customLayout.Layout;
                // Dragging returns updated drag info, which must be kept for the next move; the
                // layout is redrawn on every move while grabbing.
                dragInfo = CustomLayoutUtility.Dragging(ref lay, lay.Rows, lay.Columns, dragInfo, customLayout.Screen.WorkingArea.Width, customLayout.Screen.WorkingArea.Height, physicalPt.X, physicalPt.Y);
                // 再描画
                customLayout.Layout = lay;
                SetLayout(customLayout);
            }
        }

        /// <summary>
        /// Releasing the left button ends any drag in progress.
        /// </summary>
        private void OverlayCustomLayoutWindow_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (grabLine)
            {
                grabLine = false;
            }
        }

        /// <summary>
        /// The orientation is toggled and the mouse point refreshed before RemoveDivideLine tries
        /// to remove a line at the stored divide-bar point; the layout is redrawn only if a line
        /// was removed.
        /// </summary>
        private void OverlayCustomLayoutWindow_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            var mouse = System.Windows.Forms.Control.MousePosition;
            isHorizontal = !isHorizontal;
            customLayout.RefreshMousePoint(mouse, isHorizontal);
            var physicalPt = new System.Drawing.Point(point.X - customLayout.Screen.WorkingArea.Left, point.Y - customLayout.Screen.WorkingArea.Top);
            var lay = (GridLayout)customLayout.Layout;
            if (CustomLayoutUtility.RemoveDivideLine(ref lay, customLayout.Screen.WorkingArea.Width, customLayout.Screen.WorkingArea.Height, physicalPt.X, physicalPt.Y))
            {
                // 再描画
                customLayout.Layout = lay;
                SetLayout(customLayout);
            }
        }
    }
}
