using Xunit;
using System.Runtime.InteropServices;

namespace ScreenInStyle.Tests.ZenlaLio;

/// <summary>
/// Tests that drive the monitor stand-in (stubs/emc64) share its process-wide monitor list, so
/// they run in this one collection, one after another.
/// </summary>
[CollectionDefinition("emc64")]
public class Emc64Collection
{
}

public static class Emc64Setting
{
    // The stand-in reads the variable with getenv; Environment.SetEnvironmentVariable does not
    // reach the native environment on Linux.
    [DllImport("libc")]
    static extern int setenv(string name, string value, int overwrite);

    /// <summary>
    /// Writes these monitor lines (format: stubs/emc64/monitors.c) to a new file and points
    /// EMC64_MONITORS at it; the stand-in starts afresh from them on its next call. Returns the
    /// file, for the caller to delete.
    /// </summary>
    public static string Use(params string[] monitors)
    {
        var path = Path.Combine(Path.GetTempPath(), $"emc64-{Guid.NewGuid():N}.txt");
        File.WriteAllLines(path, monitors);
        setenv("EMC64_MONITORS", path, 1);
        return path;
    }
}
