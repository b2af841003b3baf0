/*
 * Creates a menu bar status item through raw Objective-C messages, giving it a template image from
 * the app bundle and a tooltip. A menu can be attached to it, and the item can be removed from the
 * system status bar.
 */
using System.Runtime.InteropServices;
using AppKit;
using Foundation;
using ObjCRuntime;
using ScreenInStyle.Mac.Framework;
using UIKit;

namespace ScreenInStyle.UI;

class StatusBarItem
{
    private NSObject status_bar_object_;
    private NSObject system_status_bar_object_;
    private NSObject status_bar_item_;
    private NSObject status_bar_button_;
    private NSImage? status_bar_image_ = null;
    private NSMenu? menu_ = null;

    public StatusBarItem(string tooltip_text)
    {
        status_bar_object_ = Runtime.GetNSObject(Class.GetHandle("NSStatusBar"));
        system_status_bar_object_ = status_bar_object_.PerformSelector(new Selector("systemStatusBar"));
        // A length of -1 is NSVariableStatusItemLength, so the item sizes itself to its content.
        status_bar_item_ = Runtime.GetNSObject(
            ObjCHelper.IntPtr_Send(system_status_bar_object_.Handle, "statusItemWithLength:", new NFloat(-1f)));
        
        status_bar_button_ = Runtime.GetNSObject(
            ObjCHelper.IntPtr_Send(status_bar_item_.Handle, "button"));

        // Without the bundled icon, the button has no image. Template lets the system tint the
        // image to suit the menu bar appearance.
        if(UIImage.FromBundle("icon_screeninstyle_tray")?.AsPNG() is {} image_data )
        {
            status_bar_image_ = new NSImage(image_data) { Template = true };
            ObjCHelper.Void_Send(status_bar_button_, "setImage:", status_bar_image_.Handle);
        }

        var tooltip = new NSString(tooltip_text);
        ObjCHelper.Void_Send(ObjCHelper.IntPtr_Send(status_bar_item_, "button"),
            "setToolTip:",
            tooltip.Handle);
    }

    public void Remove()
    {
        ObjCHelper.Void_Send(system_status_bar_object_, "removeStatusItem:", status_bar_item_.Handle);
    }

    public void SetMenu(NSMenu menu)
    {
        // The menu wrapper is kept in a field as well as being set on the native item.
        menu_ = menu;
        ObjCHelper.Void_Send(status_bar_item_, "setMenu:", menu_.Handle);
    }
}
