namespace ScreenInStyle.Common.Mac;

/// <summary>
/// ネイティブAPIのエラーコード
/// </summary>
public enum MacErrors
{
    /// <summary>
    /// 正常終了
    /// </summary>
    OK = 0,
    /// <summary>
    /// パラメータエラー
    /// </summary>
    ParamErr = -50,
    /// <summary>
    /// イベントが処理されなかった
    /// </summary>
    EventNotHandled = -9874,
    /// <summary>
    /// ホットキーが既に登録されている
    /// </summary>
    EventHotkeyExists = -9878,
    /// <summary>
    /// ホットキーが無効
    /// </summary>
    EventHotkeyInvalid = -9879
}
