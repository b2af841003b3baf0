/*
 * Registers global keyboard shortcuts on macOS along two paths. Letter and digit hotkeys go to the
 * Carbon RegisterEventHotKey API and come back through one application event handler. Keys flagged
 * special are instead matched against key-down events from a SpecialKeyTap. Both paths end by
 * raising HotkeyPressed. Initialize must run before any register or unregister call, since those
 * throw otherwise; it installs the native handler and enables the tap. registered_hotkeys_ is the
 * state both paths share, and Terminate empties it before removing the handler.
 */
using NLog;
using ScreenInStyle.Common.Mac;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace ScreenInStyle.Hotkey.Platform;

public partial class HotkeyRegistry : IHotkeyRegistry
{

    private static readonly ILogger logger_ = LogManager.GetCurrentClassLogger();


    /// <summary>
    /// Sequential pair laid out to match the native event type spec array that InstallEventHandler
    /// reads.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private record struct EventTypeSpec(EventClass EventClass, EventKind EventKind);


    /// <summary>
    /// Returns a copied list, so later registrations do not change a collection already handed out.
    /// </summary>
    public IReadOnlyCollection<RegisteredHotkey> RegisteredHotkeys
        => GetRegisteredHotkeys();


    /// <summary>
    /// Raised for both normal and special hotkeys; for special ones a subscriber can set Intercept
    /// on the event data to have the key event swallowed.
    /// </summary>
    public event EventHandler<HotkeyEventData>? HotkeyPressed;


    /// <summary>
    /// A second call returns early under the lock. It starts the key tap even when no special
    /// hotkey is registered yet.
    /// </summary>
    public void Initialize()
    {
        lock (initialize_locker_)
        {
            if (initialized_) return;

            // Subscribes OnEvent to the types in HandleEventTypes with no user data; the returned
            // handler reference is what RemoveEventHandler needs later.
            var error = NativeMethods.InstallEventHandler(
                NativeMethods.GetApplicationEventTarget(),
                event_delegate_,
                1,
                HandleEventTypes,
                IntPtr.Zero,
                out var ref_
            );
            // On failure nothing is marked initialized, so a later call runs the whole setup
            // again.
            if (error.IsError())
            {
                throw new Exception($"InstallEventHandler: {error}");
            }
            handler_ref_ = ref_;

            initialized_ = true;

            StartKeyboardTap();
        }
    }

    /// <summary>
    /// Does nothing if never initialized. Unregisters every hotkey before removing the native
    /// handler, so no registered hotkey outlives its handler, then clears the state so Initialize
    /// can run again.
    /// </summary>
    public void Terminate()
    {
        lock (initialize_locker_)
        {
            if (!initialized_) return;
            if (handler_ref_ == IntPtr.Zero) return;

            UnregisterAll();

            // If removal reports an error, the exception leaves initialized_ true and handler_ref_
            // unchanged.
            var error = NativeMethods.RemoveEventHandler(handler_ref_);
            if (error.IsError())
            {
                throw new Exception($"RemoveEventHandler: {error}");
            }
            handler_ref_ = IntPtr.Zero;

            initialized_    = false;
        }
    }

    /// <summary>
    /// An equal Hotkey registered twice returns the cached RegisteredHotkey without a second native
    /// registration; equality is whatever the Hotkey type uses as a dictionary key.
    /// </summary>
    public RegisteredHotkey RegisterHotkey(Hotkey hotkey)
    {
        ThrowIfNotInitialized();

        if (registered_hotkeys_.TryGetValue(hotkey, out var cachedHotkey))
        {
            return cachedHotkey;
        }

        // Special keys never reach the native hotkey API; OnTrappedKeyboard matches them instead.
        if (hotkey.Key.IsSpecialKey())
        {
            return RegisterSpecialHotkey(hotkey);
        }
        
        return RegisterNormalHotkey(hotkey);
    }

    /// <summary>
    /// Stops the tap first, then sends each stored hotkey through the same path as a single
    /// unregister.
    /// </summary>
    public void UnregisterAll()
    {
        ThrowIfNotInitialized();

        StopKeyboardTap();

        foreach (var registered_hotkey in registered_hotkeys_.Values)
        {
            UnregisterHotkey(registered_hotkey);
        }
    }

    /// <summary>
    /// Routes by the same IsSpecialKey test used at registration, so removal matches how the hotkey
    /// was stored.
    /// </summary>
    public void UnregisterHotkey(RegisteredHotkey registered_hotkey)
    {
        ThrowIfNotInitialized();

        if (registered_hotkey.Hotkey.Key.IsSpecialKey())
        {
            UnregisterSpecialHotkey(registered_hotkey);
        }
        else
        {
            UnregisterNormalHotkey(registered_hotkey);
        }
    }


    /// <summary>
    /// Cdecl signature of the native event callback; the returned code tells the native dispatcher
    /// whether the event was handled.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate MacErrors EventDelegate(nint callref, nint eventref, nint user_data);

    /// <summary>
    /// Bit values sent as the modifier argument of RegisterEventHotKey; GetModifiers sets only
    /// CmdKey, ShiftKey, OptionKey and ControlKey.
    /// </summary>
    [Flags]
    private enum KeyboardModifiers : uint
    {
        None            = 0b0000000000000000,
        ActiveFlag      = 0b0000000000000001,
        BtnState        = 0b0000000010000000,
        CmdKey          = 0b0000000100000000,
        ShiftKey        = 0b0000001000000000,
        AlphaLock       = 0b0000010000000000,
        OptionKey       = 0b0000100000000000,
        ControlKey      = 0b0001000000000000,
        RightShiftKey   = 0b0010000000000000,
        RightOptionKey  = 0b0100000000000000,
        RightControlKey = 0b0100000000000000,
    }


    /// <summary>
    /// Native virtual key codes, not in alphabetical or numeric order: for example Vk_5 is 0x17
    /// while Vk_6 is 0x16, so each value must be looked up, not computed.
    /// </summary>
    private enum KeyCode : uint
    {
        Vk_A                = 0x00,
        Vk_S                = 0x01,
        Vk_D                = 0x02,
        Vk_F                = 0x03,
        Vk_H                = 0x04,
        Vk_G                = 0x05,
        Vk_Z                = 0x06,
        Vk_X                = 0x07,
        Vk_C                = 0x08,
        Vk_V                = 0x09,
        Vk_B                = 0x0B,
        Vk_Q                = 0x0C,
        Vk_W                = 0x0D,
        Vk_E                = 0x0E,
        Vk_R                = 0x0F,
        Vk_Y                = 0x10,
        Vk_T                = 0x11,
        Vk_1                = 0x12,
        Vk_2                = 0x13,
        Vk_3                = 0x14,
        Vk_4                = 0x15,
        Vk_6                = 0x16,
        Vk_5                = 0x17,
        Vk_Equal            = 0x18,
        Vk_9                = 0x19,
        Vk_7                = 0x1A,
        Vk_Minus            = 0x1B,
        Vk_8                = 0x1C,
        Vk_0                = 0x1D,
        Vk_RightBracket     = 0x1E,
        Vk_O                = 0x1F,
        Vk_U                = 0x20,
        Vk_LeftBracket      = 0x21,
        Vk_I                = 0x22,
        Vk_P                = 0x23,
        Vk_L                = 0x25,
        Vk_J                = 0x26,
        Vk_Quote            = 0x27,
        Vk_K                = 0x28,
        Vk_Semicolon        = 0x29,
        Vk_Backslash        = 0x2A,
        Vk_Comma            = 0x2B,
        Vk_Slash            = 0x2C,
        Vk_N                = 0x2D,
        Vk_M                = 0x2E,
        Vk_Period           = 0x2F,
        Vk_Grave            = 0x32,
        Vk_KeypadDecimal    = 0x41,
        Vk_KeypadMultiply   = 0x43,
        Vk_KeypadPlus       = 0x45,
        Vk_KeypadClear      = 0x47,
        Vk_KeypadDivide     = 0x4B,
        Vk_KeypadEnter      = 0x4C,
        Vk_KeypadMinus      = 0x4E,
        Vk_KeypadEquals     = 0x51,
        Vk_Keypad0          = 0x52,
        Vk_Keypad1          = 0x53,
        Vk_Keypad2          = 0x54,
        Vk_Keypad3          = 0x55,
        Vk_Keypad4          = 0x56,
        Vk_Keypad5          = 0x57,
        Vk_Keypad6          = 0x58,
        Vk_Keypad7          = 0x59,
        Vk_Keypad8          = 0x5B,
        Vk_Keypad9          = 0x5C,
    }


    /// <summary>
    /// Compared against, or passed to, native event calls as raw values, so each must equal the
    /// platform constant exactly.
    /// </summary>
    private enum ParamType : uint
    {
        EventHotKeyID   = 0x686B6964,
    }


    private enum EventParam : uint
    {
        DirectObject    = 0x2D2D2D2D,
    }


    private enum   EventClass : uint
    {
        Keyboard    = 0x6B657962,
    }


    /// <summary>
    /// Only HotkeyPressed is listed in HandleEventTypes, so OnEvent never receives release events.
    /// </summary>
    private enum EventKind : uint
    {
        HotkeyPressed   = 5,
        HotkeyReleased  = 6,
    }


    /// <summary>
    /// One entry, matching the count of 1 passed to InstallEventHandler; adding a type here needs
    /// that count raised too.
    /// </summary>
    private static readonly EventTypeSpec[] HandleEventTypes = new[]
    {
        new EventTypeSpec(EventClass.Keyboard, EventKind.HotkeyPressed)
    };

    /// <summary>
    /// Guards only Initialize and Terminate; registration calls do not take it.
    /// </summary>
    private readonly object initialize_locker_ = new();

    /// <summary>
    /// Held for the instance's lifetime so the function pointer handed to InstallEventHandler stays
    /// valid; a delegate with no managed reference could be collected while native code still calls
    /// it.
    /// </summary>
    private readonly EventDelegate event_delegate_;

    /// <summary>
    /// Zero means no handler is installed; Terminate checks it before removing anything.
    /// </summary>
    private nint handler_ref_ = IntPtr.Zero;

    /// <summary>
    /// Keyed by Hotkey. For normal hotkeys the value's native data holds the native handle and id;
    /// for special ones it holds IntPtr.MaxValue and a default id.
    /// </summary>
    private readonly Dictionary<Hotkey, RegisteredHotkey> registered_hotkeys_ = new();

    private bool initialized_ = false;

    private readonly ScreenInStyle.Mac.SystemUtils.SpecialKeyTap specialkey_tap_ = new();


    public HotkeyRegistry()
    {
        event_delegate_ = OnEvent;
    }

    /// <summary>
    /// Checking Enabled first keeps KeyDown from being subscribed twice, since both Initialize and
    /// RegisterSpecialHotkey call this.
    /// </summary>
    private void StartKeyboardTap()
    {
        if (!specialkey_tap_.Enabled)
        {
            specialkey_tap_.KeyDown += OnTrappedKeyboard;
            specialkey_tap_.Enable();
        }
    }

    /// <summary>
    /// Unsubscribes before disabling, mirroring StartKeyboardTap so a later start subscribes
    /// exactly once.
    /// </summary>
    private void StopKeyboardTap()
    {
        if (specialkey_tap_.Enabled)
        {
            specialkey_tap_.KeyDown -= OnTrappedKeyboard;
            specialkey_tap_.Disable();
        }
    }


    /// <summary>
    /// Both id fields come from the Hotkey's hash code cast to uint, so a hash of -1 becomes
    /// 4294967295; OnHotkeyPressed later finds the entry by comparing Id only.
    /// </summary>
    private RegisteredHotkey RegisterNormalHotkey(Hotkey hotkey)
    {
        EventHotKeyID id = new();
        id.Signeture    = (uint)hotkey.GetHashCode();
        id.Id           = (uint)hotkey.GetHashCode();

        // GetKeyCode throws ArgumentException for any key outside A–Z and 0–9, before any native
        // call is made.
        var keyCode     = GetKeyCode(hotkey.Key);
        var modifiers   = GetModifiers(hotkey.Modifiers);
        // Receives the native hotkey handle, kept in HotkeyData for UnregisterEventHotKey.
        nint ref_       = IntPtr.Zero;

        var error = NativeMethods.RegisterEventHotKey(
            (uint)keyCode,
            (uint)modifiers,
            id,
            NativeMethods.GetApplicationEventTarget(),
            0,
            ref ref_
        );
        // On failure nothing is added to the dictionary, so the same Hotkey can be tried again.
        if (error.IsError())
        {
            throw new Exception("Failed to register hotkey.");
        }

        var native_data         = new HotkeyData(ref_, id);
        var registered_hotkey = new RegisteredHotkey(hotkey, native_data);
        registered_hotkeys_.Add(hotkey, registered_hotkey);
        
        logger_.Info($"Hotkey registered: Handle={ref_}");

        return registered_hotkey;
    }

    private RegisteredHotkey RegisterSpecialHotkey(Hotkey hotkey)
    {
        // Restarts the tap in case UnregisterSpecialHotkey stopped it when the last special key
        // was removed.
        StartKeyboardTap();

        // A special key has no native handle, so IntPtr.MaxValue and a default id are stored in
        // its place.
        var native_data         = new HotkeyData(IntPtr.MaxValue, default);
        var registered_hotkey   = new RegisteredHotkey(hotkey, native_data);
        registered_hotkeys_.Add(hotkey, registered_hotkey);

        logger_.Info("Hotkey registered: Key=" + hotkey.Key.ToDisplayString());

        return registered_hotkey;
    }

    /// <summary>
    /// Throws if the native data is not HotkeyData or its handle is zero. If the native call
    /// reports failure, the entry stays in the dictionary and no exception is raised.
    /// </summary>
    private void UnregisterNormalHotkey(RegisteredHotkey registered_hotkey)
    {
        var native_data = registered_hotkey.NativeData as HotkeyData
            ?? throw new InvalidOperationException("Unexpected data.");

        if (native_data.Handle == IntPtr.Zero)
        {
            throw new InvalidOperationException("Invalid state");
        }

        var error = NativeMethods.UnregisterEventHotKey(native_data.Handle);
        if (error.IsOK())
        {
            registered_hotkeys_.Remove(registered_hotkey.Hotkey);
            logger_.Info($"Hotkey unregistered: Handle={native_data.Handle}");
        }
    }

    /// <summary>
    /// Removes the entry unconditionally, then stops the tap once no remaining key is special; the
    /// next RegisterSpecialHotkey starts it again.
    /// </summary>
    private void UnregisterSpecialHotkey(RegisteredHotkey registered_hotkey)
    {
        registered_hotkeys_.Remove(registered_hotkey.Hotkey);

        if (!registered_hotkeys_.Any(x => x.Key.Key.IsSpecialKey()))
        {
            StopKeyboardTap();
        }

        logger_.Info("Hotkey unregistered: Key=" + registered_hotkey.Hotkey.Key.ToDisplayString());
    }


    /// <summary>
    /// Native dispatcher callback. For a hotkey-pressed event it reads the id struct; any other
    /// event, or a failed read, is reported as not handled.
    /// </summary>
    private MacErrors OnEvent(IntPtr call_ref, IntPtr event_ref, IntPtr user_data)
    {
        var event_class = NativeMethods.GetEventClass(event_ref);
        var event_kind  = NativeMethods.GetEventKind(event_ref);

        if (event_class == (uint)EventClass.Keyboard && event_kind == (uint)EventKind.HotkeyPressed)
        {
            EventHotKeyID hotkey_id = default;
            // The size passed is the marshalled size of EventHotKeyID, two uints or 8 bytes, and
            // the struct is filled in place through ref.
            var error = NativeMethods.GetEventParameter(
                    event_ref,
                    EventParam.DirectObject,
                    ParamType.EventHotKeyID,
                    IntPtr.Zero,
                    (uint)Marshal.SizeOf(typeof(EventHotKeyID)),
                    IntPtr.Zero,
                    ref hotkey_id
            );
            if (error.IsError())
            {
                return MacErrors.EventNotHandled;
            }

            return OnHotkeyPressed(hotkey_id);
        }

        return MacErrors.EventNotHandled;
    }

    /// <summary>
    /// Linear search over the entries comparing Id alone; entries whose native data is not
    /// HotkeyData give null and never match. With no match, FirstOrDefault returns a default pair
    /// whose Key is null.
    /// </summary>
    private MacErrors OnHotkeyPressed(EventHotKeyID hotkey_id)
    {
        var kv = registered_hotkeys_.FirstOrDefault(x => (x.Value.NativeData as HotkeyData)?.HotkeyId.Id == hotkey_id.Id);
        if (kv.Key == null)
        {
            return MacErrors.EventNotHandled;
        }

        HotkeyPressed?.Invoke(this, new HotkeyEventData(kv.Value));

        return MacErrors.OK;
    }

    /// <summary>
    /// Matches the tapped key and modifiers exactly against every registered hotkey. The event data
    /// is created before the event is raised so a subscriber can set Intercept; only after all
    /// subscribers return is InterceptEvent called.
    /// </summary>
    private void OnTrappedKeyboard(object? sender, ScreenInStyle.Mac.SystemUtils.SpecialKeyTapEventArgs args)
    {
        var key         = args.Key;
        var modifiers   = args.Modifiers;

        var kv = registered_hotkeys_.FirstOrDefault(x => x.Key.Key == key && x.Key.Modifiers == args.Modifiers);
        if (kv.Key != null)
        {
            var data = new HotkeyEventData(kv.Value);
            HotkeyPressed?.Invoke(this, data);
            if (data.Intercept)
            {
                args.InterceptEvent();
            }
        }
    }

    /// <summary>
    /// Maps letters and top-row digits only; any other key throws ArgumentException.
    /// </summary>
    private static KeyCode GetKeyCode(Keys key)
    {
        return key switch
        {
            Keys.A => KeyCode.Vk_A,
            Keys.B => KeyCode.Vk_B,
            Keys.C => KeyCode.Vk_C,
            Keys.D => KeyCode.Vk_D,
            Keys.E => KeyCode.Vk_E,
            Keys.F => KeyCode.Vk_F,
            Keys.G => KeyCode.Vk_G,
            Keys.H => KeyCode.Vk_H,
            Keys.I => KeyCode.Vk_I,
            Keys.J => KeyCode.Vk_J,
            Keys.K => KeyCode.Vk_K,
            Keys.L => KeyCode.Vk_L,
            Keys.M => KeyCode.Vk_M,
            Keys.N => KeyCode.Vk_N,
            Keys.O => KeyCode.Vk_O,
            Keys.P => KeyCode.Vk_P,
            Keys.Q => KeyCode.Vk_Q,
            Keys.R => KeyCode.Vk_R,
            Keys.S => KeyCode.Vk_S,
            Keys.T => KeyCode.Vk_T,
            Keys.U => KeyCode.Vk_U,
            Keys.V => KeyCode.Vk_V,
            Keys.W => KeyCode.Vk_W,
            Keys.X => KeyCode.Vk_X,
            Keys.Y => KeyCode.Vk_Y,
            Keys.Z => KeyCode.Vk_Z,

            Keys.D0 => KeyCode.Vk_0,
            Keys.D1 => KeyCode.Vk_1,
            Keys.D2 => KeyCode.Vk_2,
            Keys.D3 => KeyCode.Vk_3,
            Keys.D4 => KeyCode.Vk_4,
            Keys.D5 => KeyCode.Vk_5,
            Keys.D6 => KeyCode.Vk_6,
            Keys.D7 => KeyCode.Vk_7,
            Keys.D8 => KeyCode.Vk_8,
            Keys.D9 => KeyCode.Vk_9,

            _ => throw new ArgumentException("key"),
        };
    }

    /// <summary>
    /// Ctrl, Alt, Shift and Win become ControlKey, OptionKey, ShiftKey and CmdKey; for example
    /// Ctrl|Shift gives 0x1000|0x0200 = 0x1200. No other flag is read.
    /// </summary>
    private KeyboardModifiers GetModifiers(Modifiers modifiers)
    {
        var ret = KeyboardModifiers.None;

        if (modifiers.HasFlag(Modifiers.Ctrl))
        {
            ret |= KeyboardModifiers.ControlKey;
        }

        if (modifiers.HasFlag(Modifiers.Alt))
        {
            ret |= KeyboardModifiers.OptionKey;
        }

        if (modifiers.HasFlag(Modifiers.Shift))
        {
            ret |= KeyboardModifiers.ShiftKey;
        }

        if (modifiers.HasFlag(Modifiers.Win))
        {
            ret |= KeyboardModifiers.CmdKey;
        }

        return ret;
    }

    private IReadOnlyCollection<RegisteredHotkey> GetRegisteredHotkeys()
    {
        return registered_hotkeys_.Values.ToList().AsReadOnly();
    }

    private void ThrowIfNotInitialized()
    {
        if (!initialized_)
        {
            throw new InvalidOperationException("Not initialized yet.");
        }
    }


    private static partial class NativeMethods
    {
        /// <summary>
        /// Each import binds by absolute path to the Carbon framework binary, so these calls load
        /// only on macOS.
        /// </summary>
        [LibraryImport("/System/Library/Frameworks/Carbon.framework/Versions/Current/Carbon", EntryPoint = "GetApplicationEventTarget")]
        internal static partial nint GetApplicationEventTarget();

        [LibraryImport("/System/Library/Frameworks/Carbon.framework/Versions/Current/Carbon", EntryPoint = "InstallEventHandler")]
        internal static partial MacErrors InstallEventHandler(
            nint            inTarget,
            EventDelegate   inHandler,
            uint            inNumTypes,
            EventTypeSpec[] types,
            nint            userData,
            out nint        handler_ref
        );

        [LibraryImport("/System/Library/Frameworks/Carbon.framework/Versions/Current/Carbon", EntryPoint = "RemoveEventHandler")]
        internal static partial MacErrors RemoveEventHandler(nint handler);

        /// <summary>
        /// The caller starts keyRef at zero; on success it holds the handle that
        /// UnregisterEventHotKey takes later.
        /// </summary>
        [LibraryImport("/System/Library/Frameworks/Carbon.framework/Versions/Current/Carbon", EntryPoint = "RegisterEventHotKey")]
        internal static partial MacErrors RegisterEventHotKey(
            uint                    keyCode,
            uint                    modifier,
            EventHotKeyID           id,
            nint                    eventTarget,
            uint                    optionsBits,
            ref nint                keyRef
        );

        [LibraryImport("/System/Library/Frameworks/Carbon.framework/Versions/Current/Carbon", EntryPoint = "UnregisterEventHotKey")]
        internal static partial MacErrors UnregisterEventHotKey(nint keyRef);

        /// <summary>
        /// Typed to read one EventHotKeyID by ref; outtype and outsize are zero pointers, so the
        /// actual type and size are not returned.
        /// </summary>
        [LibraryImport("/System/Library/Frameworks/Carbon.framework/Versions/Current/Carbon", EntryPoint = "GetEventParameter")]
        internal static partial MacErrors GetEventParameter(
            nint        eventref,
            EventParam  name,
            ParamType   type,
            nint        outtype,
            uint        size,
            nint        outsize,
            ref EventHotKeyID data
        );

        [LibraryImport("/System/Library/Frameworks/Carbon.framework/Versions/Current/Carbon", EntryPoint = "GetEventClass")]
        internal static partial uint GetEventClass(nint eventref);

        [LibraryImport("/System/Library/Frameworks/Carbon.framework/Versions/Current/Carbon", EntryPoint = "GetEventKind")]
        internal static partial uint GetEventKind(nint eventref);
    }
}
