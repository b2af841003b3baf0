using CommunityToolkit.Mvvm.Input;
using CoreGraphics;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using ScreenInStyle.Mac.Framework;
using ScreenInStyle.UI;

namespace ScreenInStyle.Slicer.Views
{
    /// <summary>
    /// A MAUI window turned into a borderless, transparent native overlay covering one monitor's
    /// working area. Each method queues its UI work onto the main thread.
    /// </summary>
    internal class PreviewWindow : Microsoft.Maui.Controls.Window, IPreviewScreen
    {
        private bool window_opened_ = false;
        private NSWindow? native_window_ = null;

        private readonly GeneralWindow? behind_of_this_window_;
        private readonly OverlayDrawer overlay_drawer_;

        /// <summary>
        /// IsVisible changes at once, before the queued native change runs, so OnActivated can
        /// apply the latest requested visibility once the native window exists.
        /// </summary>
        public bool IsVisible { get; private set; } = false;
        public SlicerScreen? CurrentConfig { get; private set; } = null;

        private readonly bool close_on_click_;
        private System.Drawing.Rectangle window_rect_;

        public PreviewWindow(bool close_on_click, GeneralWindow? behind_of)
        {
            close_on_click_= close_on_click;
            behind_of_this_window_ = behind_of;

            var content = new GraphicsView();
            overlay_drawer_ = new(content);

            Page = new ContentPage
            {
                Content = content,
                BackgroundColor = Microsoft.Maui.Graphics.Colors.Transparent,
            };

            if (close_on_click_)
            {
                // If close_on_click is true, the window must not ignore mouse events.
                (Page as ContentPage).Content.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new RelayCommand(() => { HidePreview(); })
                });
            }

            //To hide window title, size is set to 1x1.
            MinimumWidth = 1;
            MinimumHeight = 1;
            MaximumWidth = 1;
            MaximumHeight = 1;
        }

        public void SetLayout(SlicerScreen scr)
        {
            CurrentConfig = scr;
            // Kept in a field so OnActivated can apply it if the native window does not exist yet.
            window_rect_ = CurrentConfig.Screen.WorkingArea;
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (native_window_ is not null)
                {
                    native_window_.Frame = new CGRect(window_rect_.X, window_rect_.Y, window_rect_.Width, window_rect_.Height);
                }
                overlay_drawer_.SetLayout(scr);
            });
        }

        public void Create()
        {
            //Opening preview the exact same moment as application started seems to cause freeze.
            //Therefore, it must be delayed a bit.
            Task.Run(async () =>
            {
                await Task.Delay(500);
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // Calling Create more than once still opens the window only once. If there is
                    // no current application, the flag stays false and nothing opens.
                    if (window_opened_ || Application.Current == null) return;
                    Application.Current.OpenWindow(this);
                    window_opened_ = true;
                });
            });
        }

        public void Destroy()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                Application.Current?.CloseWindow(this);
                IsVisible = false;
            });
        }

        public void ShowPreview()
        {
            IsVisible = true;
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (native_window_ is not null)
                {
                    native_window_.WindowVisibility = true;
                    var behind_of_window_nmb = behind_of_this_window_?.NativeWindow?.WindowNumber;
                    // The overlay is ordered below the other window only when that window has a
                    // native window number. Otherwise its stacking is left as it is.
                    if (behind_of_window_nmb is long _nmb)
                    {
                        native_window_.OrderWindow(NSWindowOrderingMode.NSWindowBelow, _nmb);
                    }
                }
            });
        }

        public void HidePreview()
        {
            IsVisible = false;
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (native_window_ is not null)
                {
                    native_window_.WindowVisibility = false;
                }
            });
        }

        public void HighlightPosition(System.Drawing.Point point)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                overlay_drawer_.ActivateRegion(point);
            });
        }

        public void ClearHighlight()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                overlay_drawer_.ResetActivation();
            });
        }

        protected override void OnActivated()
        {
            base.OnActivated();
            MainThread.InvokeOnMainThreadAsync(async () =>
            {
                if (native_window_ is null)
                {
                    // The native window is fetched once, on first activation, and later
                    // activations skip this whole block.
                    native_window_ = await NSWindow.CreateHolderWaitReady(this);

                    // Lifts the 1x1 limits from the constructor so that the Frame set below can
                    // size the window to the working area.
                    MinimumWidth = 0;
                    MinimumHeight = 0;
                    MaximumWidth = double.PositiveInfinity;
                    MaximumHeight = double.PositiveInfinity;

                    // Basic setting
                    native_window_.WindowVisibility = IsVisible;
                    native_window_.StyleMask = NSWindowStyleMask.Borderless;
                    // Clicks pass through to the windows underneath unless the overlay is meant to
                    // close on click.
                    native_window_.IgnoresMouseEvents = !close_on_click_;
                    /*设置窗口可接收鼠标事件*/
                    /*Set window is acceptable to mouse event.*/
                    native_window_.Opaque=false;
                    /*设置窗口不透明，否则默认窗口区域会自动填充*/
                    /*Set window to tranparent, else, it will be blocked by windows default masking.*/
                    native_window_.HasShadow = false;
                    /*设置去除窗口阴影*/
                    /*Disable shadow.*/
                    native_window_.SetBackgroundColorToTransparent();
                    /*设置窗口背景透明*/
                    /*Set background to transparent.*/
                    if (!close_on_click_)
                    {
                        // Only the pass-through overlay is raised to status-window level; a
                        // click-to-close overlay keeps the default level.
                        native_window_.WindowLevel = NSWindowLevel.StatusWindowLevel;
                    }
                    /*设置窗口层级为状态栏层级，档外部操作无法控制窗口时，会强制保持在顶层*/
                    /*When user did not manipulate(close), window will force to the toplevel window.*/
                    native_window_.Restorable = false; // Disable window restoration

                    native_window_
                        .Frame = new CGRect(window_rect_.X, window_rect_.Y, window_rect_.Width, window_rect_.Height);
                    // Applies a ShowPreview call made before the native window existed, then
                    // brings the window it must sit behind to the front.
                    if (IsVisible)
                    {
                        var behind_of_window_nmb = behind_of_this_window_?.NativeWindow?.WindowNumber;
                        if (behind_of_window_nmb is long _nmb)
                        {
                            native_window_.OrderWindow(NSWindowOrderingMode.NSWindowBelow, _nmb);
                            behind_of_this_window_?.BringToFront();
                        }
                    }
                }
            });
        }
    }
}
