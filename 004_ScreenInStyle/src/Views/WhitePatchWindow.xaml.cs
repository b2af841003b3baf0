/*
 * Window whose close button closes it, with its layout loaded from XAML.
 */
using System.Windows;

namespace ScreenInStyle.Views
{
    public partial class WhitePatchWindow : Window
    {
        public WhitePatchWindow()
        {
            InitializeComponent();
        }

        //ウィンドウ閉じる
        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
