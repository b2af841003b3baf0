using ScreenInStyle.Models.Settings;

namespace ScreenInStyle.Tests.Windows;

/// <summary>
/// hotkeywait.json: written with the default delay when missing, read when present.
/// </summary>
public class HotkeyDelayTests : IDisposable
{
    private readonly string _path = Path.Combine(Path.GetTempPath(), $"hotkeywait-{Guid.NewGuid()}.json");

    private class HotkeyDelayFile : JsonSetting<HotkeyDelay>
    {
        public HotkeyDelayFile(string path) { FilePath = path; }
    }

    [Fact]
    public void MissingFileIsWrittenWithTheDefaultAndAStoredDelayIsRead()
    {
        Assert.True(new HotkeyDelayFile(_path).LoadOrStore());
        Assert.True(File.Exists(_path));
        Assert.Equal(600, LoadWaitTime());

        File.WriteAllText(_path, "{\"WaitTime\": 250}");
        Assert.Equal(250, LoadWaitTime());
    }

    private int LoadWaitTime()
    {
        var file = new HotkeyDelayFile(_path);
        file.LoadOrStore();
        return file.Settings.WaitTime;
    }

    public void Dispose() => File.Delete(_path);
}
