/*
 * Keeps a ViewModelBase binding context informed of visibility, setting ViewIsDisplayed true when
 * the page appears and false when it disappears.
 */
using Microsoft.Maui.Controls;
using ScreenInStyle.UI.Common;
using ScreenInStyle.UI.Dialog;

namespace ScreenInStyle.UI.Contents
{
    public partial class MainPage : SisContentPage
    {
        /* ----- Events ----- */
        
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // A null or other binding context is skipped.
            if (this.BindingContext is ViewModelBase viewModel) viewModel.ViewIsDisplayed = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (this.BindingContext is ViewModelBase viewModel) viewModel.ViewIsDisplayed = false;
        }
    }
}
