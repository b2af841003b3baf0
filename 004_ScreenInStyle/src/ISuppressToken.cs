namespace ScreenInStyle;

/// <summary>
/// 抑止・解除メソッドを持つクラスのインターフェイスです。
/// </summary>
public interface ISuppressToken
{
    /// <summary>
    /// 抑止状態に設定します。
    /// </summary>
    void Suppress();

    /// <summary>
    /// 抑止状態を解除します。
    /// </summary>
    void Unsuppress();
}
