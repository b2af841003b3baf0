/*
 * Describes a macOS application by bundle identifier and display name, and finds its icon through
 * NSWorkspace, returning it as TIFF bytes in a memory stream.
 */
using Foundation;

using ScreenInStyle.Mac.Framework;

namespace ScreenInStyle.AutoColorMode
{
    using Logger = NLog.Logger;

    /// <summary>
    /// MacOSアプリケーションの実行情報
    /// </summary>
    public record AppInfo(string Identifier, string DisplayName)
    {
        /// <summary>
        /// The one-argument form leaves DisplayName as an empty string.
        /// </summary>
        public AppInfo(string identifier) : this(identifier, "") { }

        /// <summary>
        /// IdentifierからAppのアイコンを取り出す
        /// </summary>
        /// <returns></returns>
        public Stream? GetIcon()
        {
            return PlatformGetIcon();
        }

        private Stream? PlatformGetIcon()
        {
            // A null path means no application with this identifier was found, so no icon lookup
            // is tried.
            var path = NSWorkspace.Global?.URLForApplicationWithBundleIdentifier(Identifier);
            if (path == null)
            {
                return null;
            }

            var img = NSWorkspace.Global?.IconForFile(path);
            var data = img?.AsTiff();
            // Null here covers a missing workspace, a missing image or a failed TIFF conversion.
            if (data == null)
            {
                return null;
            }
            // The bytes are copied into a new stream that the caller owns.
            return new MemoryStream(data.ToArray());
        }
    }

    // NSRunningApplicationから取得したことが保証されるApp
    public record RunningApp : AppInfo
    {
        public RunningApp(string identifier, string display_name)
            : base(identifier, display_name) { }
    }
}
