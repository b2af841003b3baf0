using ScreenInStyle.Views.Pages;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ScreenInStyle.Views.Controls
{
    /// <summary>
    /// Draws the windows of the multi-window layout being set up (620x260, the same area the page
    /// places the ports in) and shows each window's port choice with its USB and sound checks.
    /// </summary>
    public partial class MultiWindowLayoutDrawer : UserControl
    {
        public MultiWindowLayoutDrawer()
        {
            InitializeComponent();
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is MultiWindowLayoutPageViewModel oldVm)
            {
                oldVm.PropertyChanged -= Vm_PropertyChanged;
            }
            if (e.NewValue is MultiWindowLayoutPageViewModel newVm)
            {
                newVm.PropertyChanged += Vm_PropertyChanged;
            }
            DrawRegions();
        }

        private void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(MultiWindowLayoutPageViewModel.layoutPattern))
            {
                DrawRegions();
            }
        }

        private void DrawRegions()
        {
            regionCanvas.Children.Clear();
            var layout = (DataContext as MultiWindowLayoutPageViewModel)?.layoutPattern;
            if (layout == null)
            {
                return;
            }
            foreach (System.Drawing.Rectangle r in layout.GetEditRegions(new System.Drawing.Rectangle(0, 0, 620, 260)))
            {
                var rect = new Rectangle
                {
                    Width = r.Width,
                    Height = r.Height,
                    Stroke = Brushes.Black,
                    StrokeThickness = 1,
                    Fill = Brushes.LightSteelBlue,
                };
                Canvas.SetLeft(rect, r.X);
                Canvas.SetTop(rect, r.Y);
                regionCanvas.Children.Add(rect);
            }
        }
    }
}
