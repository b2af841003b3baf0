/*
 * Watches session-wide keyboard events for volume and brightness keys and raises KeyDown or KeyUp
 * with the mapped key and modifiers. A CGEventTap delivers key-down and system-defined events.
 * Key-down events are matched by key code, while system-defined media-key events are decoded from
 * their Data1 field. If a handler sets Intercept, the event is intercepted at the tap.
 */
using NLog;

namespace ScreenInStyle.Mac.SystemUtils;

internal class SpecialKeyTap
{
    public event EventHandler<SpecialKeyTapEventArgs>? KeyDown;
    public event EventHandler<SpecialKeyTapEventArgs>? KeyUp;

    /// <summary>
    /// Both properties report false when no tap was created.
    /// </summary>
    public bool Enabled => tap_?.Enabled ?? false;
    public bool Active => tap_?.Active ?? false;

    /// <summary>
    /// Bits 14 and 10 match CGEventTypeSystemDefined and CGEventTypeKeyDown below, so only those
    /// two event types reach the tap.
    /// </summary>
    public const CoreGraphics.CGEventMask EventMaskSpecialKeys = (CoreGraphics.CGEventMask)((1L << 14) | (1L << 10));

    public SpecialKeyTap()
    {
        // On older systems tap_ stays null, so Enable and Disable do nothing and no events are
        // raised.
        if (OperatingSystem.IsMacOSVersionAtLeast(11, 0) || OperatingSystem.IsMacCatalystVersionAtLeast(15, 0))
        {
            // Head insertion with default options puts this tap before other taps at the session
            // location and lets it intercept events.
            tap_ = new CGEventTap(
                CoreGraphics.CGEventTapLocation.Session, CoreGraphics.CGEventTapPlacement.HeadInsert, CoreGraphics.CGEventTapOptions.Default, EventMaskSpecialKeys
                );
            tap_.EventReceived += OnEventReceived;
        }
    }

    public void Enable() => tap_?.Enable();
    public void Disable() => tap_?.Disable();

    private void OnEventReceived(object? sender, CGEventTapEventArgs e)
    {
        var type = e.Type;
        var event_ref = e.EventRef;
        if (event_ref == IntPtr.Zero)
        {
            return;
        }

        // Events of any other type are never intercepted.
        bool intercept = (int)type switch
        {
            CGEventTypeKeyDown => HandleKeyDownEvent(event_ref),
            CGEventTypeSystemDefined => HandleSystemDefinedEvent(event_ref),
            _ => false
        };
        if (intercept)
        {
            e.InterceptEvent();
        }
    }

    private bool HandleSystemDefinedEvent(IntPtr event_ref)
    {
        var ns_event = Framework.NSEvent.EventWithCGEvent(event_ref);
        var type = ns_event.Type;
        var subtype = ns_event.SubType;
        // Other system-defined events pass through untouched.
        if (type != Framework.NSEventType.SystemDefined || subtype != Framework.NSEventSubType.MediaKeys)
        {
            return false;
        }

        var (pressed, repeat, released, key) = ParseEventData(ns_event.Data1);
        if (ToKeys(key) is ScreenInStyle.Hotkey.Keys vkey)
        {
            var modifiers = ToModifiers(ns_event.ModifierFlags);
            var args = new SpecialKeyTapEventArgs(vkey, modifiers);
            if (pressed || repeat)
            {
                KeyDown?.Invoke(this, args);
            }
            else if (released)
            {
                KeyUp?.Invoke(this, args);
            }

            // The handler's Intercept choice is returned for both KeyDown and KeyUp.
            return args.Intercept;
        }

        return false;
    }

    private bool HandleKeyDownEvent(IntPtr event_ref)
    {
        var event_ = new Framework.SisCoreGraphics.SisCGEvent(event_ref);
        var keycode = event_.GetIntegerValueField(Framework.SisCoreGraphics.SisCGEvent.Field.KeyboardEventKeycode);
        // Only the listed key codes are handled, and only KeyDown is raised for them.
        if (ConvertKeyCodeToSpecialKey(keycode) is Hotkey.Keys key)
        {
            var nsevent = Framework.NSEvent.EventWithCGEvent(event_ref);
            var args = new SpecialKeyTapEventArgs(key, ToModifiers(nsevent.ModifierFlags));
            KeyDown?.Invoke(this, args);
            return args.Intercept;
        }

        return false;
    }

    static (bool pressed, bool repeat, bool released, NXKeyType keytype) ParseEventData(long data)
    {
        // Data1 packs the key type in bits 16 to 31, a state byte in bits 8 to 15 and a flag in
        // bit 0; for example, 0x00020A00 gives key type 2 and state 10.
        var keytype = (NXKeyType)((int)(data >> 16) & 0xFFFF);
        var flags_and_state = (long)(data & 0xFFFF);
        var key_state = ((int)(flags_and_state >> 8) & 0xFF);
        var pressed = key_state == 10;
        var repeat = key_state == 11;
        var released = (flags_and_state & 0x01) == 0x01;
        return (pressed, released, repeat, keytype);
    }

    static Hotkey.Keys? ConvertKeyCodeToSpecialKey(long key_code) => key_code switch
    {
        107 => Hotkey.Keys.SpecialBrightnessDown, // 輝度調整キー
        113 => Hotkey.Keys.SpecialBrightnessUp, // 輝度調整キー
        144 => Hotkey.Keys.SpecialBrightnessUp, // 輝度調整キー
        145 => Hotkey.Keys.SpecialBrightnessDown, // 輝度調整キー
        _ => null
    };

    static Hotkey.Keys? ToKeys(NXKeyType key) => key switch
    {
        NXKeyType.Mute => Hotkey.Keys.SpecialVolumeMute,
        NXKeyType.SoundUp => Hotkey.Keys.SpecialVolumeUp,
        NXKeyType.SoundDown => Hotkey.Keys.SpecialVolumeDown,
        NXKeyType.BrightnessUp => Hotkey.Keys.SpecialBrightnessUp,
        NXKeyType.BrightnessDown => Hotkey.Keys.SpecialBrightnessDown,
        _ => null
    };

    /// <summary>
    /// Each recognised bit adds one modifier, so 0x60000 yields Shift and Ctrl; other bits are
    /// ignored.
    /// </summary>
    static Hotkey.Modifiers ToModifiers(nuint modifiers)
    {
        var mods = Hotkey.Modifiers.None;
        if (((int)modifiers & 0x20000) != 0)
        {
            mods |= Hotkey.Modifiers.Shift;
        }
        if (((int)modifiers & 0x40000) != 0)
        {
            mods |= Hotkey.Modifiers.Ctrl;
        }
        if (((int)modifiers & 0x80000) != 0)
        {
            mods |= Hotkey.Modifiers.Alt;
        }
        if (((int)modifiers & 0x100000) != 0)
        {
            mods |= Hotkey.Modifiers.Win;
        }
        return mods;
    }


    /// <summary>
    /// These are the key types read from bits 16 to 31 of Data1; a type not listed here maps to no
    /// key.
    /// </summary>
    private enum NXKeyType
    {
        SoundUp = 0,
        SoundDown = 1,
        BrightnessUp = 2,
        BrightnessDown = 3,
        Mute = 7,
    }

    private readonly CGEventTap? tap_;

    private static readonly Logger logger_ = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// These values double as the bit positions used in EventMaskSpecialKeys.
    /// </summary>
    private const int CGEventTypeKeyDown = 10;
    private const int CGEventTypeSystemDefined = 14;

}
