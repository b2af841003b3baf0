/*
 * Opens one fixed-size update wizard window whose root navigation page shows the update details,
 * raising the suppress token while it is open and then closing the main window. Start and Dismiss
 * are paired through window_: Start does nothing while a window exists, Dismiss does nothing
 * without one, and any deactivation of the wizard dismisses it.
 */
using CommunityToolkit.Maui;
using ScreenInStyleCommon.SoftwareUpdate;
using ScreenInStyleCommon.SystemUtils;

namespace ScreenInStyle.UI.Contents.SoftwareUpdateWizard;

/// <summary>
/// ソフトウェアの更新手続きを管理します。
/// </summary>
public class SoftwareUpdateWizardManager : ISoftwareUpdateWizardManager
{
    /// <summary>
    /// Lazy, so the update service is resolved only when CreateWindow builds the details page.
    /// </summary>
    private readonly Lazy<ISoftwareUpdateService> swup_service_;
    private readonly ISystemInfoProvider system_info_provider_;
    private readonly IWindowService window_service_;
    private readonly ISuppressToken suppress_token_;
    /// <summary>
    /// Set in Start and cleared in Dismiss, so it is non-null only while the wizard is open;
    /// IsWizardActive reads it.
    /// </summary>
    private GeneralWindow? window_;

    public bool IsWizardActive => window_ != null;

    public SoftwareUpdateWizardManager(Lazy<ISoftwareUpdateService> swup_service, ISystemInfoProvider system_info_provider, IWindowService window_service, ISuppressToken suppress_token)
    {
        swup_service_ = swup_service;
        system_info_provider_ = system_info_provider;
        window_service_ = window_service;
        suppress_token_ = suppress_token;
    }

    public void Start()
    {
        if (window_ != null)
        {
            return;
        }

        suppress_token_.Suppress();
        window_ = CreateWindow();
        window_service_.OpenWindow(window_);
        // Subscribed after OpenWindow; clicking another window closes the wizard and releases the
        // suppression through Dismiss.
        window_.Deactivated += (o, e) => Dismiss();

        // INFO: ウィンドウを開いた後にメインウィンドウを閉じないと、開けなくなってしまうので注意。
        // https://github.com/dotnet/maui/issues/26165
        var main_window = window_service_.GetMainWindow();
        if (main_window != null)
        {
            window_service_.CloseWindow(main_window);
        }
    }

    public void Dismiss()
    {
        if (window_ == null)
        {
            return;
        }

        // Mirrors the Suppress in Start; the null guard above keeps the pair balanced when Dismiss
        // runs more than once.
        suppress_token_.Unsuppress();
        window_service_.CloseWindow(window_);
        window_ = null;
    }

    public void ActivateWizard()
    {
        window_?.BringToFront();
    }

    private GeneralWindow CreateWindow() =>
        new(root: new NavigationPage(new UpdateDetailsPage(swup_service_.Value, system_info_provider_)))
        {
            // A fixed 500x300 size with all caption buttons off leaves only the wizard's own flow
            // or deactivation to close it.
            FixedWindowSize = new(width: 500, height: 300),
            MinimizeButtonEnabled = false,
            MaximizeButtonEnabled = false,
            CloseButtonEnabled = false,
        };
}
