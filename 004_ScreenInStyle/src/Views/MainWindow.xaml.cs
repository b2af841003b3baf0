/*
 * Code-behind for the main window. Closing the window reports the close to the window controller,
 * and a left-button press that reaches the window drags it.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Shell;

namespace ScreenInStyle.Views
{
    /// <summary>
    /// MainWindows.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            App.appController.windowController.onClosedMainWindow();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
