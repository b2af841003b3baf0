using ScreenInStyle.AppSettings.Capability;

namespace ScreenInStyle;

/// <summary>
/// アプリケーション定数
/// </summary>
public static class AppConstants
{
    /// <summary>
    /// システム領域のデータを保存するディレクトリのパス
    /// </summary>
    public static string SystemAppDataDirectoryPath => Path.Combine("/", "Library", "Application Support", "EVSATOR", "Screen InStyle");

    /// <summary>
    /// アプリのデータを保存用のディレクトリのパス
    /// </summary>
    public static string AppDataDirectoryPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Library", "Application Support", "EVSATOR", "Screen InStyle");

    /// <summary>
    /// アプリの設定を保存するファイルのパス
    /// </summary>
    public static string AppSettingsFilePath => Path.Combine(AppDataDirectoryPath, "settings.json");

    /// <summary>
    /// メニューの制限情報を保存するファイルのパス
    /// </summary>
    public static string MenuRestrictionsFilePath => Path.Combine(SystemAppDataDirectoryPath, "menu_restrictions.json");

    /// <summary>
    /// 同梱ディスプレイ機能データのリソース検索キー
    /// </summary>
    public static string BuiltinMonitorCapabilityDataResourceName => "Capabilities/monitors.json";

    /// <summary>
    /// 洗い出したディスプレイ機能データを保存するファイルのパス
    /// </summary>
    public static string CollectedMonitorCapabilityDataFilePath => Path.Combine(AppDataDirectoryPath, "collected_capabilities.json");
}
