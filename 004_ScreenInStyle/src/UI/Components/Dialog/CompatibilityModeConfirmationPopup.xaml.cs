/*
 * A yes/no confirmation popup that creates its own dialog manager and closes the dialog through it
 * with the chosen result.
 */
namespace ScreenInStyle.UI.Components.Dialog;

public partial class CompatibilityModeConfirmationPopup : ContentView, IDialogView
{
    /// <summary>
    /// OneWayToSource pushes the DialogManager built by the default value creator out to any bound
    /// source, so a host can obtain it.
    /// </summary>
    public static readonly BindableProperty PopupManagerProperty = BindableProperty.Create(
        "PopupManager",
        typeof(IDialogManager),
        typeof(CompatibilityModeConfirmationPopup),
        null,
        BindingMode.OneWayToSource,
        null,
        null,
        null,
        null,
        bindable => new DialogManager((IDialogView)bindable));

    public IDialogManager PopupManager => (IDialogManager)GetValue(PopupManagerProperty);

    public CompatibilityModeConfirmationPopup()
    {
        InitializeComponent();
        // CloseDialog is called on the concrete DialogManager, so these casts expect PopupManager
        // to hold that type.
        NoButton.Command = new Command(() =>
        {
            ((DialogManager)PopupManager).CloseDialog(DialogResult.No);
        });
        YesButton.Command = new Command(() =>
        {
            ((DialogManager)PopupManager).CloseDialog(DialogResult.Yes);
        });
    }

    public void Show()
    {
        IsVisible = true;
    }
    public void Hide()
    {
        IsVisible = false;
    }
}
