/*
 * Wraps an app's info for display, caching its icon bytes once so every Icon read hands out fresh
 * read-only streams over them; the registered variant adds a colour mode.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using ScreenInStyle.AutoColorMode;

namespace ScreenInStyle.UI.Contents.AutoColorModeVM {
public class AppInfoData {
    /// <summary>
    /// The Lazy runs LoadIcon only on the first stream request, not in the constructor.
    /// </summary>
    private readonly Lazy<byte[]> icon_data_;

    public AppInfo AppInfo { get; }
    public string DisplayName { get; }
    public ImageSource Icon {
        get {
            // Each stream opened gets its own read-only MemoryStream over the shared cached array.
            return ImageSource.FromStream(async c_token => await Task.Run(() => new MemoryStream(this.icon_data_.Value, false)));
        }
    }

    public AppInfoData(AppInfo info) {
        this.AppInfo = info;
        this.DisplayName = info.DisplayName;

        this.icon_data_ = new Lazy<byte[]>(LoadIcon);
    }

    private byte[] LoadIcon() {
        using (var strm = this.AppInfo.GetIcon()) {
            // A missing icon is cached as an empty array.
            if (strm == null) {
                return Array.Empty<byte>();
            }
            
            // A MemoryStream is copied out directly, skipping the CopyTo buffer.
            if (strm is MemoryStream m_mem) {
                return m_mem.ToArray();
            }
            
            using (var mem = new MemoryStream()) {
                strm.CopyTo(mem);
                return mem.ToArray();
            }
        }
    }
}

public class RegisteredAppInfoData : AppInfoData {
    public ColorModeItem ColorMode { get; }

    public RegisteredAppInfoData(AppInfo info, ColorModeItem colorMode) : base(info) {
        this.ColorMode = colorMode;
    }
}
}
