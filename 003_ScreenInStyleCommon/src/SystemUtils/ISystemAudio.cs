using ScreenInStyleCommon.MonitorManagement;

namespace ScreenInStyleCommon.SystemUtils;

/// <summary>
/// System audio of this computer.
/// </summary>
public interface ISystemAudio
{
    /// <summary>
    /// Get current output monitor.
    /// </summary>
    /// <returns> Monitor. null if not connected. </returns>
    IMonitor? GetCurrentAudioOutputMonitor();
}
