/*
 * Describes one display as an immutable record built from the display library's screen data. It
 * carries EDID details and offers identifier strings built from that data. Its working area is
 * taken from the macOS screen with the same display ID.
 */
using System.Runtime.Versioning;
using ZenlaLio;
using ZenlaLio.MInfo2;
using ScreenInStyle.Mac.Framework;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;
using Size = System.Drawing.Size;

namespace ScreenInStyle.MonitorManagement
{
  public record EdidInfo(string Product, string Serial, uint ProductCode, string Manufacturer);

  public record Screen(bool IsPrimary, Rectangle Bounds, Rotation Rotation, EdidInfo EdidInfo, DeviceIdentifier DeviceId)
  {
    /// <summary>
    /// デスクトップが別のモニタに移されたときにウィンドウを再配置するために、一意に判別できるIDを添付するためのやつ.
    /// </summary>
    public string Identifier { get => $"{DeviceId}|{Bounds.X}|{Bounds.Y}|{Bounds.Width}|{Bounds.Height}"; }

    public Point Position { get => new(Bounds.X, Bounds.Y); }
    public Size Resolution { get => new(Bounds.Width, Bounds.Height); }
    /// <summary>
    /// This is recomputed on every read, so it follows changes in the visible area without
    /// rebuilding the record.
    /// </summary>
    public Rectangle WorkingArea { get => PlatformGetWorkingArea(); }
    /// <summary>
    /// 代替のモニタIDとでも言おうか.
    /// </summary>
    /// <seealso cref="EvsatorMonitor.AlternativeMonitorName"/>
    public string AlternativeScreenName { get => $"{DeviceId.Value.ToString()}_{this.EdidInfo.Manufacturer}_{this.EdidInfo.ProductCode.ToString()}"; }

    /// <summary>
    /// Each read of the property queries the library again, and the conversion runs only when the
    /// result is enumerated.
    /// </summary>
    public static IEnumerable<Screen> AllScreens { get => MiScreen.AllScreens().Select(x => From(x)); }

    public static Screen From(MiScreen screen)
    {
      return new(
        screen.IsPrimary,
        new Rectangle(
          screen.Bounds.Origin.X,
          screen.Bounds.Origin.Y,
          screen.Bounds.Size.Width,
          screen.Bounds.Size.Height
        ),
        screen.ScreenRotation,
        new EdidInfo(screen.Product, screen.Serial, screen.ProductCode, screen.Manufacturer),
        screen.DeviceIdentifier
      );
    }

    [SupportedOSPlatform("macos")]
    Rectangle PlatformGetWorkingArea()
    {
      // Fractional coordinates of the visible frame are truncated by the int casts. If no NSScreen
      // has this display ID, Bounds is returned instead.
      if (NSScreen.FindByDisplayId(DeviceId.Value) is NSScreen screen)
      {
        // NSScreenのフレームをRectangleに変換
        var visibleFrame = screen.VisibleFrame;
        return new Rectangle(
          (int)visibleFrame.X,
          (int)visibleFrame.Y,
          (int)visibleFrame.Width,
          (int)visibleFrame.Height
        );
      }

      // フォールバックとして、Boundsをそのまま返す
      return Bounds;
    }
  }
}
