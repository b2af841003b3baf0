namespace ScreenInStyle;

/// <summary>
/// ScreenInStyleMain が開始・停止する機能サービス
/// </summary>
public interface IScreenInStyleFunctionService
{
    /// <summary>
    /// 機能を開始する
    /// </summary>
    void Start();

    /// <summary>
    /// 機能を停止する
    /// </summary>
    void Stop();
}
