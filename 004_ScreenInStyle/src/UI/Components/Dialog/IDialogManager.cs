namespace ScreenInStyle.UI.Components.Dialog;

/// <summary>
/// Answer of a dialog.
/// </summary>
public enum DialogResult
{
    No,
    Yes,
}

/// <summary>
/// Shows a dialog view and waits for its answer.
/// </summary>
public interface IDialogManager
{
    Task<DialogResult> ShowDialogAsync();

    void CloseDialog();
}

/// <summary>
/// A view that a <see cref="IDialogManager"/> shows and hides.
/// </summary>
public interface IDialogView
{
    void Show();

    void Hide();
}
