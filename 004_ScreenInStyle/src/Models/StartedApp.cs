/*
 * Holds an application's path, name and icon for display, and keeps a WPF BitmapSource copy of the
 * icon alongside the System.Drawing.Icon. init sets the fields and then goes through the icon
 * setter, the only place that builds iconBitmap.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ScreenInStyle.Models
{
    public class StartedApp
    {
        private string _path;
        private string _name;
        private BitmapSource _iconBitmap;
        private System.Drawing.Icon _icon;
        
        public string path
        {
            get { return _path; }
            set { _path = value; }
        }

        public string name
        {
            get { return _name; }
            set { _name = value; }
        }

        public BitmapSource iconBitmap
        {
            get { return _iconBitmap; }
        }

        /// <summary>
        /// Setting the icon always rebuilds iconBitmap, so iconBitmap is never null after
        /// construction. A null icon becomes a blank 1x1 bitmap. The HBITMAP handles created here
        /// are deleted once the bitmap has been copied.
        /// </summary>
        public System.Drawing.Icon icon
        {
            get { return _icon; }
            set 
            {
                _icon = value;
                if (_icon != null)
                {
                    _iconBitmap = ToBitmapSource(_icon.ToBitmap());
                }
                else
                {
                    _iconBitmap = ToBitmapSource(new System.Drawing.Bitmap(1,1));
                }
            }
        }

        /// <summary>
        /// Disposes the bitmap it is given, so callers must pass one they no longer need. Both
        /// icon.ToBitmap and the 1x1 bitmap create a new bitmap on each call. A null palette and
        /// Int32Rect.Empty convert the whole image.
        /// </summary>
        private static BitmapSource ToBitmapSource(System.Drawing.Bitmap bitmap)
        {
            using (bitmap)
            {
                IntPtr hBitmap = bitmap.GetHbitmap();
                try
                {
                    return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                }
                finally
                {
                    Win32.NativeMethods.DeleteObject(hBitmap);
                }
            }
        }

        public void init(string pathTemp, string nameTemp, System.Drawing.Icon iconTemp)
        {
            _path = pathTemp;
            _name = nameTemp;
            // Cleared first, then replaced straight away by the icon setter on the next line.
            _iconBitmap = null;
            // Assigns through the property rather than _icon so that the bitmap gets built.
            icon = iconTemp;
        }

        public StartedApp(string path, string name, System.Drawing.Icon icon)
        {
            init(path, name, icon);
        }
    }
}
