namespace ScreenInStyle.UI;

/// <summary>
/// ウィンドウのスタイル (値は NSWindowStyleMask と同じ)
/// </summary>
public enum WindowStyle : ulong
{
    Borderless = 0,
    Titled = 1,
    Resizable = 8
}

/// <summary>
/// 基準のウィンドウに対する重なり順
/// </summary>
public enum WindowOrder
{
    Above,
    Below
}

/// <summary>
/// ウィンドウのタイトルバーボタン
/// </summary>
public enum WindowControlButton
{
    Close,
    Minimize,
    Maximize
}
