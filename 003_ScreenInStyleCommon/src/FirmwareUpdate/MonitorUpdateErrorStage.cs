namespace ScreenInStyleCommon.FirmwareUpdate;

/// <summary>
/// モニタ更新エラーが発生したシーケンス段階。
/// </summary>
public enum MonitorUpdateErrorStage
{
    /// <summary>
    /// 段階不定または未特定。
    /// </summary>
    None,

    /// <summary>
    /// 更新開始前のプリチェック。
    /// </summary>
    Precheck,

    /// <summary>
    /// 更新データ転送中。
    /// </summary>
    Transfer,

    /// <summary>
    /// 更新トリガー送信時。
    /// </summary>
    Trigger,

    /// <summary>
    /// モニタ再接続待機中。
    /// </summary>
    Reconnect,

    /// <summary>
    /// 更新結果検証中。
    /// </summary>
    Verify,
}
