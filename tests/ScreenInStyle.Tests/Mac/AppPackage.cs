using System.Reflection;
using Microsoft.Maui.Storage;

namespace ScreenInStyle.Tests.Mac;

/// <summary>
/// The app package that Mac Catalyst's FileSystem reads (the bundle): here the test's output
/// folder, where the Mac project's Capabilities/*.json are copied. MAUI on plain net10.0 has no
/// FileSystem of its own, and FileSystem.SetCurrent is internal.
/// </summary>
static class AppPackage
{
    public static void Use()
    {
        typeof(FileSystem).GetMethod("SetCurrent", BindingFlags.Static | BindingFlags.NonPublic)!
            .Invoke(null, [new BundleFileSystem()]);
    }

    class BundleFileSystem : IFileSystem
    {
        public string CacheDirectory => Path.GetTempPath();

        public string AppDataDirectory => Path.GetTempPath();

        public Task<Stream> OpenAppPackageFileAsync(string filename)
            => Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));

        public Task<bool> AppPackageFileExistsAsync(string filename)
            => Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
    }
}
