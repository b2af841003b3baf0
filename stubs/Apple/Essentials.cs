// Stands in for MAUI Essentials' Mac Catalyst part, which plain net10.0 lacks (its members throw there): MainThread on the
// main loop, FileSystem reading the app bundle (the program's folder), Browser handing a URL to the system's opener.
using System.Diagnostics;
using System.Reflection;
using CoreFoundation;
using Microsoft.Maui.Storage;

namespace Microsoft.Maui.ApplicationModel;

public static class MacCatalystEssentials
{
    /// <summary>
    /// Installs the bundle FileSystem and the Browser (UIApplication.Main does it; tests may call it without Main).
    /// </summary>
    public static void Install()
    {
        SetCurrent(typeof(FileSystem), "SetCurrent", new BundleFileSystem());
        SetCurrent(typeof(Browser), "SetDefault", new SystemBrowser());
    }

    /// <summary>
    /// MainThread is the loop's thread; BeginInvokeOnMainThread posts to the loop.
    /// </summary>
    internal static void UseMainLoop(CFRunLoop loop)
    {
        typeof(MainThread).GetMethod("SetCustomImplementation", BindingFlags.Static | BindingFlags.NonPublic)!
            .Invoke(null, [new Func<bool>(() => Thread.CurrentThread == loop.Thread), new Action<Action>(action => loop.Post(action))]);
    }

    private static void SetCurrent(Type type, string method, object implementation)
        => type.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic)!.Invoke(null, [implementation]);

    private sealed class BundleFileSystem : IFileSystem
    {
        public string CacheDirectory => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Library", "Caches");

        public string AppDataDirectory => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Library");

        public Task<Stream> OpenAppPackageFileAsync(string filename)
            => Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));

        public Task<bool> AppPackageFileExistsAsync(string filename)
            => Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
    }

    /// <summary>
    /// Prints the URL on stdout as "[browser] URL" and starts xdg-open on it where there is one.
    /// </summary>
    private sealed class SystemBrowser : IBrowser
    {
        public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options)
        {
            Console.WriteLine($"[browser] {uri}");
            try
            {
                using var process = Process.Start(new ProcessStartInfo("xdg-open", uri.ToString()) { UseShellExecute = false });
                return Task.FromResult(true);
            }
            catch (System.ComponentModel.Win32Exception)
            {
                return Task.FromResult(false);
            }
        }
    }
}
