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
        /// are not deleted in this code.
        /// </summary>
        public System.Drawing.Icon icon
        {
            get { return _icon; }
            set 
            {
                _icon = value;
                if (_icon != null)
                {
                    _iconBitmap = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(_icon.ToBitmap().GetHbitmap(), IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                }
                else
                {
                    _iconBitmap = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(new System.Drawing.Bitmap(1,1).GetHbitmap(), IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                }
            }
        }

        /// <summary>
        /// The bitmap is produced through the icon setter, so the order here does not matter for
        /// the result.
        /// </summary>
        public void init(string pathTemp, string nameTemp, System.Drawing.Icon iconTemp)
        {
            _path = pathTemp;
            _name = nameTemp;
            _iconBitmap = null;
            icon = iconTemp;
        }

        public StartedApp(string path, string name, System.Drawing.Icon icon)
        {
            init(path, name, icon);
        }
    }
}
