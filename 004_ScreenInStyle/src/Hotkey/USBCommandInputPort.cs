namespace ScreenInStyle.Hotkey;

/// <summary>
/// USBウィンドウ表示に使用する入力ポートの種類
/// </summary>
public enum UsbCommandInputPort
{
    /// <summary>
    /// DSUB1
    /// </summary>
    DSUB1 = 100,
    /// <summary>
    /// DSUB2
    /// </summary>
    DSUB2 = 101,
    /// <summary>
    /// DVI1
    /// </summary>
    DVI1 = 200,
    /// <summary>
    /// DVI2
    /// </summary>
    DVI2 = 201,
    /// <summary>
    /// DP1
    /// </summary>
    DP1 = 300,
    /// <summary>
    /// DP2
    /// </summary>
    DP2 = 301,
    /// <summary>
    /// HDMI1
    /// </summary>
    HDMI1 = 400,
    /// <summary>
    /// HDMI2
    /// </summary>
    HDMI2 = 401
}
