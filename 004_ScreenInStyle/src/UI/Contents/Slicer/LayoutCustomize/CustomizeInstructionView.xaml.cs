/*
 * A page whose bound Add and Cancel commands only raise the EditDone and EditCanceled events,
 * leaving any response to subscribers.
 */
using System.Globalization;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls;

namespace ScreenInStyle.UI.Contents.Slicer.LayoutCustomize;

public partial class CustomizeInstructionView : ContentPage
{
    public event EventHandler? EditDone;
    public event EventHandler? EditCanceled;

    public CustomizeInstructionView()
    {
        InitializeComponent();

        // XAML binds to this anonymous object by property name, and the language code is read once
        // here, so later culture changes won't update it.
        BindingContext = new
        {
            AddCommand = new RelayCommand(() => EditDone?.Invoke(this, EventArgs.Empty)),
            CancelCommand = new RelayCommand(() => EditCanceled?.Invoke(this, EventArgs.Empty)),
            CurrentUICulture = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName
        };
    }
}
