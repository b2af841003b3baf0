namespace ScreenInStyleCommon.SoftwareUpdate.State;

/// <summary>
/// State Pattの基底。
/// </summary>
public abstract record SoftwareUpdateState
{
}

/// <summary>
/// 起動時の状態。
/// </summary>
public record Idle : SoftwareUpdateState;


/// <summary>
/// アップデートの確認中。
/// </summary>
public record Checking : SoftwareUpdateState;

/// <summary>
/// ダウンロード中。
/// </summary>
/// <param name="Progress">ダウンロードの進捗率。[%]が単位</param>
public record Downloading(int Progress) : SoftwareUpdateState;

/// <summary>
/// 最新版を使っており、アップデートの必要なし。
/// </summary>
public record NoUpdateAvailable : SoftwareUpdateState;

/// <summary>
/// 新しいパッケージが公開されている状態。
/// </summary>
/// <param name="PackageInfo">パッケージ情報</param>
public record NewUpdateAvailable(PackageInfo PackageInfo) : SoftwareUpdateState;
