namespace ScreenInStyle.UI.Common;

/// <summary>
/// Asks once, for one settings session (handed from page to page), before compatibility mode is turned on.
/// </summary>
public class CompatibilityModeConfirmationHelper
{
    /// <summary>
    /// True until the user has confirmed.
    /// </summary>
    public bool IsConfirmationRequired { get; private set; } = true;

    public void Confirmed()
    {
        IsConfirmationRequired = false;
    }
}
