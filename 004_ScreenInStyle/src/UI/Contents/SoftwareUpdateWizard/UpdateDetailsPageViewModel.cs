/*
 * Builds the display text for the update details page from the update package info and the app
 * version, and exposes Next, which moves to the download page, and Cancel, which passes
 * cancellation to the update service.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ScreenInStyleCommon.SoftwareUpdate;
using ScreenInStyleCommon.SystemUtils;

namespace ScreenInStyle.UI.Contents.SoftwareUpdateWizard;

partial class UpdateDetailsPageViewModel : ObservableObject
{
    private readonly ITypeBasedNavigation navigation_;
    private readonly ISoftwareUpdateService swup_service_;

    public string CurrentVersion { get; }
    public string LatestVersion { get; }
    public string Description { get; }

    public UpdateDetailsPageViewModel(ITypeBasedNavigation navigation, ISoftwareUpdateService swup_service, ISystemInfoProvider system_info_provider)
    {
        navigation_ = navigation;
        swup_service_ = swup_service;

        // Read once at construction, so the shown versions and description do not change while the
        // page stays open.
        var package_info = swup_service_.GetUpdatePackageInfo();
        CurrentVersion = system_info_provider.GetAppVersion().ToString();
        LatestVersion = package_info.PackageVersion.ToString();

        var culture = system_info_provider.GetCulture();
        // Falls back from the UI language to "en" to an empty string; with fr-FR, "fr" is tried
        // first, then "en".
        Description = package_info.Description.GetValueOrDefault(culture.TwoLetterISOLanguageName) ?? package_info.Description.GetValueOrDefault("en") ?? "";
    }

    [RelayCommand]
    private async Task Next()
    {
        // NOTE: ソフトウェア更新のため、このビューはナビゲーションスタックから削除しません。
        await navigation_.PushAsync(typeof(DownloadingPage), animated: false);
    }

    [RelayCommand]
    private void Cancel()
    {
        // No window is closed here; the view model only notifies the service.
        swup_service_.CancelUpdateWizard();
    }
}
