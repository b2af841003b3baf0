namespace ScreenInStyle;

/// <summary>
/// Suppressメソッドの呼び出しによって、
/// 処理が抑止状態にあるかどうかを判定する機能を持つクラスのインターフェイスです。
/// </summary>
public interface ISuppressChecker
{
    /// <summary>
    /// 処理が抑止状態にあることを示す値を取得します。
    /// </summary>
    /// <remarks>
    /// 抑止状態にある時のみtrueを返します。
    /// </remarks>
    bool Suppressed
    {
        // This is read-only, so callers cannot change the state through it; that is done through
        // ISuppressToken.
        get;
    }
}
