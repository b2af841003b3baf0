/*
 * Loads the page's XAML, then binds it to an anonymous object that flags whether the process runs
 * on Windows.
 */
namespace ScreenInStyle.UI.Contents.ColorAdjust
{
    public partial class WhitePatchPage : ContentPage
    {
        public WhitePatchPage()
        {
            InitializeComponent();

            BindingContext = new
            {
                IsWinttow = OperatingSystem.IsWindows()
            };

        }
    }
}
