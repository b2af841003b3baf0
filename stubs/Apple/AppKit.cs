// Stands in for AppKit of the Apple bindings: the colour, image and cursor objects that the program hands to its own AppKit wrappers, and the classes its menu-bar icon messages (NSStatusBar, NSStatusItem, NSStatusBarButton, NSMenu, NSMenuItem).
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

/// <summary>
/// The system status bar (the menu bar's right side). The host prints its items' menus and clicks their items.
/// </summary>
[Register("NSStatusBar")]
internal sealed class NSStatusBar : NSObject
{
    internal static NSStatusBar System { get; } = new NSStatusBar();

    private readonly List<NSStatusItem> items_ = new();

    internal IReadOnlyList<NSStatusItem> Items
    {
        get { lock (items_) return items_.ToList(); }
    }

    [Export("systemStatusBar")]
    private static NSStatusBar SystemStatusBar() => System;

    [Export("statusItemWithLength:")]
    private NSStatusItem StatusItemWithLength(nfloat length)
    {
        var item = new NSStatusItem();
        lock (items_)
            items_.Add(item);
        return item;
    }

    [Export("removeStatusItem:")]
    private void RemoveStatusItem(NSStatusItem item)
    {
        lock (items_)
            items_.Remove(item);
    }
}

[Register("NSStatusItem")]
internal sealed class NSStatusItem : NSObject
{
    internal NSStatusBarButton Button { get; } = new NSStatusBarButton();

    internal NSMenu? Menu { get; private set; }

    [Export("button")]
    private NSStatusBarButton GetButton() => Button;

    [Export("setMenu:")]
    private void SetMenu(NSMenu menu) => Menu = menu;
}

[Register("NSStatusBarButton")]
internal sealed class NSStatusBarButton : NSObject
{
    internal string? ToolTip { get; private set; }

    [Export("setImage:")]
    private void SetImage(NSImage image) { }

    [Export("setToolTip:")]
    private void SetToolTip(NSString tool_tip) => ToolTip = tool_tip.ToString();
}

[Register("NSMenu")]
internal sealed class NSMenu : NSObject
{
    private readonly List<NSMenuItem> items_ = new();

    internal IReadOnlyList<NSMenuItem> Items
    {
        get { lock (items_) return items_.ToList(); }
    }

    [Export("setAutoenablesItems:")]
    private void SetAutoenablesItems(bool flag) { }

    [Export("addItem:")]
    private void AddItem(NSMenuItem item)
    {
        lock (items_)
            items_.Add(item);
    }
}

/// <summary>
/// A menu item: a click sends its action to its target with the item as the sender.
/// </summary>
[Register("NSMenuItem")]
internal sealed class NSMenuItem : NSObject
{
    internal string Title { get; private set; } = "";

    internal bool IsSeparator { get; private set; }

    internal bool Enabled { get; private set; } = true;

    internal bool Hidden { get; private set; }

    private NSObject? target_;
    private string? action_;

    [Export("separatorItem")]
    private static NSMenuItem SeparatorItem() => new NSMenuItem { IsSeparator = true };

    [Export("initWithTitle:action:keyEquivalent:")]
    private NSMenuItem Init(NSString title, nint action, NSString key_equivalent)
    {
        Title = title.ToString();
        action_ = ObjCRuntime.Selector.NameOf(action);
        return this;
    }

    [Export("setTarget:")]
    private void SetTarget(NSObject target) => target_ = target;

    [Export("setEnabled:")]
    private void SetEnabled(bool enabled) => Enabled = enabled;

    [Export("setHidden:")]
    private void SetHidden(bool hidden) => Hidden = hidden;

    internal void Click()
    {
        if (target_ != null && action_ != null)
            target_.PerformSelector(new ObjCRuntime.Selector(action_), this);
    }
}
