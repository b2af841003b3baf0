/*
 * Thin wrappers over AppKit's NSMenu and NSMenuItem, built by sending Objective-C messages
 * directly. The menu keeps a managed reference to each item it adds as well as adding it natively.
 * Each item sets itself as its own target, so its exported OnClicked: method raises Clicked.
 */
using AppKit;
using Foundation;
using ObjCRuntime;
using ScreenInStyle.Mac.Framework;

namespace ScreenInStyle.UI;

class NSMenu
{
    private readonly List<NSMenuItem> items_ = new List<NSMenuItem>();
    private readonly NSObject obj_;

    public nint Handle => obj_.Handle;

    public IReadOnlyList<NSMenuItem> Items => items_.AsReadOnly();
    
    public NSMenu()
    {
        obj_ = Runtime.GetNSObject(ObjCHelper.IntPtr_Send(ObjCHelper.IntPtr_Send(
            Class.GetHandle("NSMenu"), "alloc"), "init"));
        
        // Auto-enabling is turned off so that the Enabled values set on items are kept instead of
        // being recomputed by AppKit.
        ObjCHelper.Void_Send(obj_, "setAutoenablesItems:", false);
    }
    
    public void AddMenuItem(NSMenuItem menu_item)
    {
        items_.Add(menu_item);
        ObjCHelper.Void_Send(obj_.Handle, "addItem:", menu_item.Handle);
    }
}

class NSMenuItem : NSObject
{
    public event EventHandler? Clicked;
    private readonly NSObject obj_;

    public nint Handle => obj_.Handle;
    
    public bool Enabled
    {
        set => ObjCHelper.Void_Send(obj_, "setEnabled:", value);
    }
    
    public bool Hidden
    {
        set => ObjCHelper.Void_Send(obj_, "setHidden:", value);
    }
    
    public NSMenuItem(string title, string key_equivalent = "")
    {
        obj_ = Runtime.GetNSObject(ObjCHelper.IntPtr_Send(
            Class.GetHandle("NSMenuItem"), "alloc"));
        
        // The action selector is OnClicked: and the target is this object's base handle, so a
        // click reaches the exported method below.
        ObjCHelper.IntPtr_Send(obj_.Handle, "initWithTitle:action:keyEquivalent:",
            new NSString(title).Handle,
            new Selector("OnClicked:").Handle,
            new NSString(key_equivalent).Handle);
        
        ObjCHelper.Void_Send(obj_.Handle, "setTarget:", base.Handle);
    }

    private NSMenuItem(NSObject item)
    {
        obj_ = item;
    }
    
    /// <summary>
    /// Separators come from the class method separatorItem and get no target, so they never raise
    /// Clicked.
    /// </summary>
    public static NSMenuItem CreateSeparator()
    {
        return new NSMenuItem(Runtime.GetNSObject(Class.GetHandle("NSMenuItem"))
            .PerformSelector(new Selector("separatorItem")));
    }

    [Export("OnClicked:")]
    private void OnClicked(NSObject sender)
    {
        Clicked?.Invoke(this, EventArgs.Empty);
    }
}
