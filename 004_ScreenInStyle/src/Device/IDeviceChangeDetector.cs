namespace ScreenInStyle.Device;

/// <summary>
/// <see cref="IDeviceChangeDetector.DeviceChanged"/> イベントで転送する <see cref="EventType" /> のフラグ値の種類。
/// </summary>
[Flags]
public enum EventType
{
    /// <summary>
    /// タイプ指定なし
    /// </summary>
    NoInformation = 0,

    /// <summary>
    /// デバイスの追加イベントでのみ送信
    /// </summary>
    Added = 1,

    /// <summary>
    /// デバイスの取り外しイベントでのみ送信
    /// </summary>
    Removed = 2,

    /// <summary>
    /// デバイスの追加と取り外しイベントの両方を送信
    /// </summary>
    Both = Added | Removed
}

/// <summary>
/// デバイスの変更を検出するインターフェイスです。
/// </summary>
public interface IDeviceChangeDetector
{
    /// <summary>
    /// デバイスの変更を検出するとき、発生するイベントです。
    /// </summary>
    event EventHandler<DeviceChangedEventArgs>? DeviceChanged;

    /// <summary>
    /// ディスプレイの状態を検出するとき、発生するイベントです。
    /// </summary>
    event EventHandler<ScreenChangedEventArgs>? ScreenChanged;

    /// <summary>
    /// インスタンスのリソースを初期化します。
    /// </summary>
    void Initialize();

    /// <summary>
    /// インスタンスのリソースを終了化します。
    /// </summary>
    void Terminate();
}
