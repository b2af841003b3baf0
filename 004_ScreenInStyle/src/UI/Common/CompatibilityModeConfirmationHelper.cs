using ScreenInStyle.AppSettings;

namespace ScreenInStyle.UI.Common;

/// <summary>
/// Asks once, for one settings session (handed from page to page), before compatibility mode is turned on.
/// </summary>
public class CompatibilityModeConfirmationHelper
{
    private readonly IAppSettingsService app_settings_service_;

    public CompatibilityModeConfirmationHelper(IAppSettingsService app_settings_service)
    {
        app_settings_service_ = app_settings_service;
    }

    /// <summary>
    /// True until the user has confirmed.
    /// </summary>
    public bool IsConfirmationRequired { get; private set; } = true;

    /// <summary>
    /// Allows compatibility mode in the settings, so the next monitor detection turns it on.
    /// </summary>
    public void Confirmed()
    {
        IsConfirmationRequired = false;
        app_settings_service_.Settings.General.AllowUseCompatibilityMode = true;
    }
}
