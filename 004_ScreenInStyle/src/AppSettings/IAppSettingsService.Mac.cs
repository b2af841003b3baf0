namespace ScreenInStyle.AppSettings
{
    /// <summary>
    /// settings.json と menu_restrictions.json を読み書きするサービス
    /// </summary>
    public interface IAppSettingsService
    {
        AppSettings Settings { get; }

        MenuRestrictions MenuRestrictions { get; }

        Task Load();

        Task Store();
    }
}
