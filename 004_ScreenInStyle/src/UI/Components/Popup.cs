/*
 * Shows a MAUI view in a borderless popup window placed at the mouse pointer and shifted to stay
 * on the screen under it. The first Show builds the window and opens it through the injected
 * window service. That first Show positions and reveals the window only once its platform instance
 * is ready. Later Show calls reposition and reveal the same window. Hide only clears visibility,
 * and Dispose closes the window through the same service.
 */
using System;
using System.Drawing;
using System.Linq;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Media;
using ScreenInStyle.MonitorManagement;
using ScreenInStyle.Mac;
using ScreenInStyle.Mac.Framework;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Graphics.Platform;
using Screen = ScreenInStyle.MonitorManagement.Screen;

namespace ScreenInStyle.UI.Components
{
    public class Popup : IDisposable
    {
        private readonly IWindowService window_service_;
        private Microsoft.Maui.Controls.View view_;
        private FramelessWindow window_;

        /// <summary>
        /// Setting this resizes a live window at once; before the first Show, the stored value is
        /// applied by SetBounds.
        /// </summary>
        public Microsoft.Maui.Graphics.Size Size { 
            get
            {
                return Size_;
            }
            set
            {
                Size_ = value;

                window_?.SetWindowSize(Size_);
            }
        }
        private Microsoft.Maui.Graphics.Size Size_ = new Microsoft.Maui.Graphics.Size(100, 100);
        private PopupPosition Position { get; set; }

        public Popup(Microsoft.Maui.Controls.View view, IWindowService window_service)
        {
            view_ = view;
            window_service_ = window_service;
        }

        public void Show()
        {
            // The first call returns here; the ready handler below does the positioning and
            // showing.
            if(window_ == null) 
            {
                OpenPopupWindow();
                return;
            }

            SetBounds();
            window_.Visible = true;
        }

        public void Hide()
        {
            if(window_ == null) return;

            window_.Visible = false;
        }

        private void OpenPopupWindow()
        {
            var contentPage = new Microsoft.Maui.Controls.ContentPage();
            contentPage.Content = view_;

            window_ = new FramelessWindow(contentPage, true);
            window_.Resizable = false;
            window_.Movable = false;
            window_.IgnoreInteraction = true;
            // Starts hidden so it can't appear before SetBounds has placed it.
            window_.Visible = false;

            window_.PlatformInstanceReady += (_, _) => 
            {
                if(window_.NativeWindow != null) 
                    window_.NativeWindow.StyleMask = NSWindowStyleMask.Borderless;

                SetBounds();
                window_.Visible = true;

            };

            window_service_.OpenWindow(window_);
        }

        private void SetBounds()
        {
            var mouse_location = NSEvent.Global.MouseLocation;
            // When no screen contains the pointer, the raw pointer location is used unchanged.
            var current_screen = Screen.AllScreens.FirstOrDefault(x => x.Bounds.Contains(mouse_location));

            var x = mouse_location.X;
            var y = mouse_location.Y;

            if (current_screen != null)
            {
                var right_max = current_screen.Bounds.X + current_screen.Bounds.Width;
                var bottom_max = current_screen.Bounds.Y + current_screen.Bounds.Height;

                // If the popup would overrun the right edge, it moves left with a 32-unit margin:
                // screen X 0, width 1920, pointer X 1850 and width 100 give 1920 < 1950, so x =
                // 1920 - 100 - 32 = 1788.
                x = (int)(right_max < mouse_location.X + Size_.Width ? right_max - Size_.Width - 32 : mouse_location.X);
                y = (int)(bottom_max < mouse_location.Y + Size_.Height ? bottom_max - Size_.Height - 32 : mouse_location.Y);
            }

            window_?.SetWindowPosition(new Microsoft.Maui.Graphics.Point(x, y));
            window_?.SetWindowSize(Size_);
        }

        private bool disposedValue;

        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls do nothing after the first.
            if (!disposedValue)
            {
                if (disposing)
                {
                    // A window exists only if Show was called, so there may be nothing to close.
                    if (window_ != null)
                        window_service_.CloseWindow(window_);
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {

            Dispose(disposing: true);

            GC.SuppressFinalize(this);
        }
    }
}
