namespace ScreenInStyle.MyColor;

/// <summary>
/// マイカラーをモニターに適用した結果
/// </summary>
public enum ApplyResult
{
    Success,
    KeyLocked,
    NotSupportedDICOM,
    NotStable,
    InvalidFactoryPanelLuminance,
    Unknown
}

/// <summary>
/// マイカラー適用処理の稼働状態
/// </summary>
public enum RunningState
{
    Idle,
    Running
}
