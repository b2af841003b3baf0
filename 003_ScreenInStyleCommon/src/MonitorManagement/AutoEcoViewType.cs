namespace ScreenInStyleCommon.MonitorManagement;

/// <summary>
/// Implemented auto eco-view type.
/// </summary>
public enum AutoEcoViewType
{
    /// <summary>
    /// <see cref="AutoEcoView"/> implemented by <see cref="AutoEcoViewDetail3Point"/>.
    /// </summary>
    T_3Points = 1,

    /// <summary>
    /// <see cref="AutoEcoView"/> implemented by <see cref="AutoEcoViewDetailVer2"/>.
    /// </summary>
    Version2 = 2,

    /// <summary>
    /// Unknown implementation.
    /// </summary>
    Unknown = 0,
}
