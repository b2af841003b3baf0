using System.Diagnostics;
using Foundation;

namespace ScreenInStyle.SystemUtils;

/// <summary>
/// The user's login items (System Events).
/// </summary>
internal static class StartupItem
{
    /// <summary>
    /// Adds this app to the login items under <paramref name="app_name"/>, unless an item of that
    /// name is there already.
    /// </summary>
    public static void Register(string app_name)
    {
        var path = NSBundle.MainBundle.BundlePath;
        var script = $"tell application \"System Events\" to if not (exists login item \"{app_name}\") then "
            + $"make login item at end with properties {{path:\"{path}\", hidden:true, name:\"{app_name}\"}}";
        var start_info = new ProcessStartInfo("osascript") { RedirectStandardError = true };
        start_info.ArgumentList.Add("-e");
        start_info.ArgumentList.Add(script);
        using var process = Process.Start(start_info) ?? throw new InvalidOperationException("osascript did not start.");
        var error = process.StandardError.ReadToEnd();
        process.WaitForExit();
        if (process.ExitCode != 0)
        {
            throw new InvalidOperationException($"Login item registration failed: {error}");
        }
    }
}
