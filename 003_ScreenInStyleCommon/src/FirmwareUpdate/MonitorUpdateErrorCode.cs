namespace ScreenInStyleCommon.FirmwareUpdate;

/// <summary>
/// モニタの更新処理中に発生しうるエラーコード。
/// </summary>
public enum MonitorUpdateErrorCode
{
    /// <summary>
    /// 対象モニタが検出できない。
    /// </summary>
    MonitorUnavailable,

    /// <summary>
    /// 対象モニタがモニタFW更新に対応していない。
    /// </summary>
    MonitorNotSupported,

    /// <summary>
    /// 更新パッケージファイルが読み込めない。
    /// </summary>
    PackageLoadFailed,

    /// <summary>
    /// 更新パッケージが対象モニタに適用不可。
    /// </summary>
    PackageNotApplicable,

    /// <summary>
    /// モニタ側のFW更新が失敗した。
    /// </summary>
    DeviceUpdateFailed,

    /// <summary>
    /// モニタ再接続待機がタイムアウト。
    /// </summary>
    ReconnectTimeout,

    /// <summary>
    /// ユーザーキャンセルによって更新が中断された。
    /// </summary>
    Canceled,

    /// <summary>
    /// 想定外エラー。
    /// </summary>
    UnexpectedError,
}
