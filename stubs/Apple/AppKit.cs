// Stands in for AppKit of the Apple bindings: the colour, image and cursor objects that the program hands to its own AppKit wrappers.
using Foundation;

namespace AppKit;

public class NSColor : NSObject
{
    private NSColor(nfloat red, nfloat green, nfloat blue, nfloat alpha)
    {
        RedComponent = red;
        GreenComponent = green;
        BlueComponent = blue;
        AlphaComponent = alpha;
    }

    public static NSColor ClearColor { get; } = new NSColor(0, 0, 0, 0);

    internal nfloat RedComponent { get; }

    internal nfloat GreenComponent { get; }

    internal nfloat BlueComponent { get; }

    internal nfloat AlphaComponent { get; }
}

public class NSImage : NSObject
{
    private readonly NSData data_;

    public NSImage(NSData data)
    {
        data_ = data;
    }

    /// <summary>
    /// A template image is drawn in the menu bar's colours instead of its own.
    /// </summary>
    public bool Template { get; set; }

    /// <summary>
    /// The TIFF data of the image, or null when the image was not made from TIFF data (no encoder here).
    /// </summary>
    public NSData? AsTiff()
    {
        var bytes = data_.ToArray();
        var is_tiff = bytes.Length >= 4 && ((bytes[0] == 'I' && bytes[1] == 'I' && bytes[2] == 42 && bytes[3] == 0) || (bytes[0] == 'M' && bytes[1] == 'M' && bytes[2] == 0 && bytes[3] == 42));
        return is_tiff ? data_ : null;
    }
}

public class NSCursor : NSObject
{
    private NSCursor(string name)
    {
        Name = name;
    }

    public static NSCursor ArrowCursor { get; } = new NSCursor("arrow");

    public static NSCursor ResizeUpDownCursor { get; } = new NSCursor("resizeUpDown");

    public static NSCursor ResizeLeftRightCursor { get; } = new NSCursor("resizeLeftRight");

    /// <summary>
    /// The cursor last set; the arrow until then.
    /// </summary>
    internal static NSCursor CurrentCursor { get; private set; } = ArrowCursor;

    internal string Name { get; }

    public void Set() => CurrentCursor = this;
}
