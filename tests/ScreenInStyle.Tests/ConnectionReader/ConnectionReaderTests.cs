using System.Reflection;
using Newtonsoft.Json.Linq;

namespace ScreenInStyle.Tests.ConnectionReader;

/// <summary>
/// Runs ConnectionReader's Main in-process, with its program-data folder pointed at a temporary one.
/// </summary>
public class ConnectionReaderTests : IDisposable
{
    private static readonly Type program = Type.GetType("ConnectionReader.Program, ConnectionReader", true)!;
    private readonly string src = Directory.CreateTempSubdirectory().FullName;
    private readonly string output = Directory.CreateTempSubdirectory().FullName;

    public ConnectionReaderTests()
    {
        SetField("OutputDirPath", output);
        SetField("_currentDirPath", Directory.GetCurrentDirectory());
        SetField("_serverConnectionEnabled", false);
        SetField("_serverAddress", string.Empty);
        SetField("_update", false);
        File.WriteAllText(Path.Combine(src, "config.json"), "{\"language\":\"en\",\"serverConnectionEnabled\":false,\"serverAddress\":\"\"}");
    }

    public void Dispose()
    {
        Directory.Delete(src, true);
        Directory.Delete(output, true);
    }

    private static void SetField(string name, object value) =>
        program.GetField(name, BindingFlags.Static | BindingFlags.NonPublic)!.SetValue(null, value);

    private static void Run(params string[] args) =>
        program.GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic)!.Invoke(null, new object[] { args });

    private JObject OutputConfig() => JObject.Parse(File.ReadAllText(Path.Combine(output, "config.json")));

    [Fact]
    public void CopiesConfigAndAppliesPascalCaseConnectionFile()
    {
        File.WriteAllText(Path.Combine(src, "connection.json"), "{\"ServerConnectionEnabled\":true,\"ServerAddress\":\"srv.local:8080\"}");

        Run("-src", src);

        var config = OutputConfig();
        Assert.True((bool)config["serverConnectionEnabled"]!);
        Assert.Equal("srv.local:8080", (string?)config["serverAddress"]);
        Assert.Equal("en", (string?)config["language"]);
    }

    [Fact]
    public void ServerArgumentOverridesConnectionFile()
    {
        File.WriteAllText(Path.Combine(src, "connection.json"), "{\"serverConnectionEnabled\":\"false\",\"serverAddress\":\"old.local\"}");

        Run("-src", src, "-server", "new.local");

        var config = OutputConfig();
        Assert.True((bool)config["serverConnectionEnabled"]!);
        Assert.Equal("new.local", (string?)config["serverAddress"]);
    }

    [Theory]
    [InlineData(true, "{\"serverConnectionEnabled\":true,\"serverAddress\":\"a\"}")]
    [InlineData(false, "{\"serverConnectionEnabled\":true}")]
    [InlineData(false, "{\"serverConnectionEnabled\":\"maybe\",\"serverAddress\":\"a\"}")]
    public void LeavesOutputUntouchedOnWrongArgumentsOrIncompleteConnectionFile(bool wrongArgumentCount, string connection)
    {
        File.WriteAllText(Path.Combine(output, "config.json"), "{\"keep\":1}");
        File.WriteAllText(Path.Combine(src, "connection.json"), connection);

        if (wrongArgumentCount)
        {
            Run("-src", src, "-server");
        }
        else
        {
            Run("-src", src);
        }

        // A wrong argument count touches nothing; an incomplete connection file stops the run after the copy.
        Assert.Equal(wrongArgumentCount ? "{\"keep\":1}" : File.ReadAllText(Path.Combine(src, "config.json")), File.ReadAllText(Path.Combine(output, "config.json")));
    }
}
