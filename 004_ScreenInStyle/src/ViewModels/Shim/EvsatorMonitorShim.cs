/*
 * Adapts one Monitor model to IEvsatorMonitor, reading and writing its color temperature, gain,
 * auto EcoView, power and on-screen information by serial and product. Most calls go through the
 * app-wide monitor controller, while power and the HID handle use the native library directly.
 * Every access except GetMonitorHandle runs under this instance's lock, and failures surface as
 * EmcException.
 */
using ScreenInStyle.Common;
using ScreenInStyle.Controllers;
using ScreenInStyle.Libs.Emerror;
using ScreenInStyle.Models;
using ScreenInStyleCommon.MonitorManagement;
using System.Runtime.CompilerServices;
using Libemc = ScreenInStyle.Libs.Libemc.NativeMethods;
using Monitor = ScreenInStyle.Models.Monitor;

using static ScreenInStyle.ViewModels.Shim.Emc;

namespace ScreenInStyle.ViewModels.Shim;

public interface IEvsatorMonitor
{
    string Product { get; }
    string Serial { get; }
    string DisplayProduct { get; }
    string IdentifiableName { get; }

    uint ColorTemperature { set; get; }
    Gain Gain { set; get; }

    bool IsAutoEcoViewSupported { get; }
    Condition AutoEcoView { set; get; }

    Condition Power { get; }

    void ShowSpecialInformation();
    void HideSpecialInformation();
    nint GetMonitorHandle();
}

public class EvsatorMonitorShim : IEvsatorMonitor
{
    public string Product => monitor_.product;
    public string Serial => monitor_.serial;
    public string DisplayProduct => Monitor.getSimplifiedProduct(Product);
    public string IdentifiableName => monitor_.identifiableName;

    /// <summary>
    /// Each shim has its own lock, so separately created shims for one monitor do not serialize
    /// against each other.
    /// </summary>
    private object lockObject = new object();

    private readonly Monitor monitor_;
    /// <summary>
    /// Starts at 0 and becomes null after a hide, so further hides do nothing until the next show
    /// stores a state.
    /// </summary>
    private uint? lastKeyLockState = 0;

    public EvsatorMonitorShim(Monitor monitor)
    {
        monitor_ = monitor;
    }


    //色温度設定値

    public uint ColorTemperature
    {
        // ThrowIfError wraps the lock, so the lock is released before any throw. CallerMemberName
        // yields the property name, so a false result throws with Command ColorTemperature and
        // EM_FAILED.
        set => ThrowIfError(() =>
        {
            return ExecWithLock(() =>
            {
                return App.appController.monitorController.setColorTemperature(Serial, Product, value);
            });
        });
        get => ExecWithLock(() =>
        {
            uint? ret = App.appController.monitorController.getColorTemperature(Serial, Product);
            // A null reading becomes an exception, and the lock statement releases the lock as the
            // exception propagates.
            if (!ret.HasValue)
            {
                throw new EmcException("GetColorTemperature", NativeMethods.EmError.EM_FAILED);
            }
            return ret.Value;
        });
    }
    //輝度ゲイン
    public Gain Gain {
        set => ThrowIfError(() =>
        {
            return ExecWithLock(() =>
            {
                return App.appController.monitorController.setGain(Serial, Product, value.Red, value.Green, value.Blue);
            });
        });
        get => ExecWithLock(() =>
        {
            Tuple<uint, uint, uint>? ret = App.appController.monitorController.getGain(Serial, Product);
            if (ret is null)
            {
                throw new EmcException("GetGain", NativeMethods.EmError.EM_FAILED);
            }
            return new Gain(ret.Item1, ret.Item2, ret.Item3);
        });
    }
    //オートEcoView設定値
    public bool IsAutoEcoViewSupported => monitor_.supportedAutoEcoView;
    public Condition AutoEcoView {
        set => ThrowIfError(() =>
        {
            return ExecWithLock(() =>
            {
                // Only Condition.On turns the mode on; any other value is sent as off.
                return App.appController.monitorController.setAutoEcoView(Serial, Product, value == Condition.On);
            });
        });
        get => ExecWithLock(() =>
        {
            // The controller returns a plain bool, so this getter raises no EmcException of its
            // own.
            bool value = App.appController.monitorController.getAutoEcoView(Serial, Product);
            return value ? Condition.On : Condition.Off;
        });
    }

    //本体電源状態
    public Condition Power => ExecWithLock(() =>
                                            {
                                                // Support is checked first, so an unsupported
                                                // monitor reports EM_UNSUPPORTED instead of the
                                                // EM_FAILED used for a failed read.
                                                if (!Libemc.EmCtrlSupportedPower(Serial, Product))
                                                    throw new EmcException("GetPower", NativeMethods.EmError.EM_UNSUPPORTED);
                                                bool value = false;
                                                if (NativeMethods.EmFAILED(Libemc.EmCtrlGetPower(Serial, Product, ref value)))
                                                    throw new EmcException("GetPower", NativeMethods.EmError.EM_FAILED);
                                                return value ? Condition.On : Condition.Off;
                                            });

    public void ShowSpecialInformation()
    {
        ExecWithLock(() =>
        {
            // Keeps the returned key lock state, which may be null, for HideSpecialInformation;
            // the callback passed is empty.
            lastKeyLockState = App.appController.monitorController.showSpecialInformation(Serial, Product, () => { });
        });
    }

    public void HideSpecialInformation()
    {
        // The state is checked outside the lock and read again inside it.
        if (lastKeyLockState is uint keyLockState)
            ExecWithLock(() =>
            {
                App.appController.monitorController.hideSpecialInformation(Serial, Product, lastKeyLockState.Value);
                lastKeyLockState = null;
            });
    }

    public Monitor GetMonitor() => monitor_;
    public nint GetMonitorHandle()
    {
        IntPtr handle = IntPtr.Zero;
        // Any result other than EM_SUCCESS yields IntPtr.Zero; this call does not take the lock.
        if (Libemc.EmCtrlGetHIDHandle(Serial, Product, ref handle) is NativeMethods.EmError.EM_SUCCESS) return handle;
        return IntPtr.Zero;
    }

    private void ExecWithLock(Action func)
    {
        lock (lockObject)
        {
            func();
        }
    }
    private T ExecWithLock<T>(Func<T> func)
    {
        lock (lockObject)
        {
            return func();
        }
    }

    /// <summary>
    /// Throws EmcException with the calling member's name and set_error when func returns false.
    /// </summary>
    private void ThrowIfError(Func<bool> func, NativeMethods.EmError set_error = NativeMethods.EmError.EM_FAILED, [CallerMemberName] string command = "Unknown")
    {
        if (!func()) throw new EmcException(command, set_error);
    }
}
