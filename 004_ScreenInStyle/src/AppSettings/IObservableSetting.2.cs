namespace ScreenInStyle.AppSettings;

/// <summary>
/// 設定変更可能なオブジェクト
/// </summary>
internal interface IObservableSetting
{
    /// <summary>
    /// 設定変更を通知する
    /// </summary>
    void NotifyChange();

    /// <summary>
    /// 設定変更イベント
    /// </summary>
    event EventHandler SettingChanged;
}
