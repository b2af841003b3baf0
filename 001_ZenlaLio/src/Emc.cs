using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Extensions.Logging;

namespace ZenlaLio
{
    /// <summary>
    /// Public API: each member calls the EmCtrl* function of the same job. A native result other
    /// than EM_SUCCESS throws EmcException with the member's name as the command.
    /// </summary>
    public partial class Emc
    {
        static ILogger logger_;

        static void Check(EmError error, string command)
        {
            if (error == EmError.EM_SUCCESS) return;
            logger_?.LogDebug("{Command} failed: {Error}", command, error);
            throw new EmcException(command, error);
        }

        static FunctionSupport Support(bool supported) => supported ? FunctionSupport.Supported : FunctionSupport.NotSupported;

        #region session
        public static void SetLogger(ILogger logger) { logger_ = logger; }

        public static void SetThreadUnsafeOption(bool disable_thread_safety)
        {
            Check(EmCtrlSetThreadUnsafeOption(disable_thread_safety), nameof(SetThreadUnsafeOption));
        }

        public static uint Version() => EmCtrlGetVersion();

        /// <summary>
        /// Searches pass_size times over pass; returns the number of monitors found.
        /// </summary>
        public static uint CtrlFind(EmCtrlCommunicationPass pass, uint pass_size)
        {
            return EmCtrlFind(Enumerable.Repeat((int)pass, (int)pass_size).ToArray(), pass_size);
        }

        public static void CtrlRelease() { Check(EmCtrlRelease(), nameof(CtrlRelease)); }

        public static (string Serial, string Product) GetSerialProduct(uint index)
        {
            var serial = new StringBuilder(64);
            var product = new StringBuilder(64);
            Check(EmCtrlGetSerialProduct(index, serial, product), nameof(GetSerialProduct));
            return (serial.ToString(), product.ToString());
        }

        public static void Save(string serial, string product, SaveParameter parameter) { Check(EmCtrlSave(serial, product, parameter), nameof(Save)); }
        public static void Reset(string serial, string product, ResetParameter parameter) { Check(EmCtrlReset(serial, product, parameter), nameof(Reset)); }
        #endregion

        #region input port
        public static FunctionSupport IsInputPortSupported(string serial, string product) => Support(EmCtrlSupportedInputPort(serial, product));

        public static InputPort GetInputPort(string serial, string product)
        {
            var port = InputPort.Unknown;
            Check(EmCtrlGetInputPort(serial, product, ref port), nameof(GetInputPort));
            return port;
        }

        public static void SetInputPort(string serial, string product, InputPort port) { Check(EmCtrlSetInputPort(serial, product, port), nameof(SetInputPort)); }

        public static FunctionSupport IsInputSignalModeSupported(string serial, string product) => Support(EmCtrlSupportedInputSignalMode(serial, product));

        public static InputSignalMode GetInputSignalMode(string serial, string product)
        {
            var mode = InputSignalMode.Unknown;
            Check(EmCtrlGetInputSignalMode(serial, product, ref mode), nameof(GetInputSignalMode));
            return mode;
        }

        /// <summary>
        /// Null when the monitor has no such port.
        /// </summary>
        public static string GetPortName(string serial, string product, InputPort port)
        {
            var name = new StringBuilder(100);
            uint size = (uint)name.Capacity;
            var error = EmCtrlGetPortName(serial, product, port, name, ref size);
            if (error == EmError.EM_UNSUPPORTED) return null;
            Check(error, nameof(GetPortName));
            return name.ToString();
        }

        /// <summary>
        /// Names of the given ports that the monitor has, each port once.
        /// </summary>
        public static IEnumerable<(InputPort Port, string Name)> GetPortNames(string serial, string product, IEnumerable<InputPort> ports)
        {
            return ports.Distinct()
                .Select(port => (Port: port, Name: GetPortName(serial, product, port)))
                .Where(x => x.Name != null)
                .ToList();
        }
        #endregion

        #region split display
        public static FunctionSupport IsSplitDisplayModeSupported(string serial, string product) => Support(EmCtrlSupportedSplitDisplayMode(serial, product));

        public static SplitDisplayMode GetSplitDisplayMode(string serial, string product)
        {
            var mode = SplitDisplayMode.Single;
            Check(EmCtrlGetSplitDisplayMode(serial, product, ref mode), nameof(GetSplitDisplayMode));
            return mode;
        }

        public static void SetSplitDisplayMode(string serial, string product, SplitDisplayMode mode) { Check(EmCtrlSetSplitDisplayMode(serial, product, mode), nameof(SetSplitDisplayMode)); }

        public static FunctionSupport IsEnableWholeWindowColorSettingSupported(string serial, string product) => Support(EmCtrlSupportedEnableWholeWindowColorSetting(serial, product));

        public static bool GetEnableWholeWindowColorSetting(string serial, string product)
        {
            bool on = false;
            Check(EmCtrlGetEnableWholeWindowColorSetting(serial, product, ref on), nameof(GetEnableWholeWindowColorSetting));
            return on;
        }

        public static void SetEnableWholeWindowColorSetting(string serial, string product, bool enabled) { Check(EmCtrlSetEnableWholeWindowColorSetting(serial, product, enabled), nameof(SetEnableWholeWindowColorSetting)); }

        public static FunctionSupport IsEVActiveWindowSupported(string serial, string product) => Support(EmCtrlSupportedEVActiveWindow(serial, product));

        /// <summary>
        /// Throws EmcException with UnsupportedInModeSkipFlagCheck while the monitor shows a single
        /// screen.
        /// </summary>
        public static EVActiveWindow GetEVActiveWindow(string serial, string product)
        {
            var window = EVActiveWindow.Screen1;
            Check(EmCtrlGetEVActiveWindow(serial, product, ref window), nameof(GetEVActiveWindow));
            return window;
        }

        public static void SetEVActiveWindow(string serial, string product, EVActiveWindow window) { Check(EmCtrlSetEVActiveWindow(serial, product, window), nameof(SetEVActiveWindow)); }

        public static bool GetSupportedSplitDisplaySettingsUSBWindow(string serial, string product) => EmCtrlSupportedSplitDisplaySettingsUSBWindow(serial, product);

        public static FunctionSupport IsSplitDisplaySettingsSupported(string serial, string product) => Support(EmCtrlSupportedSplitDisplaySettings(serial, product));

        public static SplitDisplayLayout GetSupportedSplitDisplayLayout(string serial, string product, SplitDisplayMode mode)
        {
            uint flags = 0;
            Check(EmCtrlGetSupportedSplitDisplayLayout(serial, product, mode, ref flags), nameof(GetSupportedSplitDisplayLayout));
            return (SplitDisplayLayout)flags;
        }

        /// <summary>
        /// Layouts of every split mode. A monitor without split-display settings throws
        /// UnsupportedCommandException.
        /// </summary>
        public static Dictionary<SplitDisplayMode, SplitDisplayLayout> GetSupportedSplitDisplayLayouts(string serial, string product)
        {
            var layouts = new Dictionary<SplitDisplayMode, SplitDisplayLayout>();
            foreach (var mode in Enum.GetValues<SplitDisplayMode>().Distinct())
            {
                uint flags = 0;
                var error = EmCtrlGetSupportedSplitDisplayLayout(serial, product, mode, ref flags);
                if (error == EmError.EM_UNSUPPORTED) throw new UnsupportedCommandException(nameof(GetSupportedSplitDisplayLayouts));
                Check(error, nameof(GetSupportedSplitDisplayLayouts));
                layouts[mode] = (SplitDisplayLayout)flags;
            }
            return layouts;
        }

        public static (SplitDisplaySettings Settings, IEnumerable<InputPort> Ports) GetSplitDisplaySettings(string serial, string product, SplitDisplayMode mode)
        {
            var settings = new EmCtrlSplitDisplaySettings();
            var ports = new int[SplitDisplayPortCount];
            uint count = (uint)ports.Length;
            Check(EmCtrlGetSplitDisplaySettings(serial, product, mode, ref settings, ports, ref count), nameof(GetSplitDisplaySettings));
            return (new SplitDisplaySettings((SplitDisplayLayout)settings.layout, (SplitDisplaySize)settings.size, (SplitDisplayPosition)settings.position, settings.usbWindow, settings.soundWindow),
                ports.Take((int)count).Select(x => (InputPort)x).ToList());
        }

        public static void SetSplitDisplaySettings(string serial, string product, SplitDisplayMode mode, SplitDisplaySettings settings, IEnumerable<InputPort> ports)
        {
            var native = new EmCtrlSplitDisplaySettings
            {
                layout = (int)settings.Layout,
                position = (int)settings.Position,
                size = (int)settings.Size,
                usbWindow = settings.UsbWindow,
                soundWindow = settings.SoundWindow,
            };
            var port_array = ports.Select(x => (int)x).ToArray();
            Check(EmCtrlSetSplitDisplaySettings(serial, product, mode, native, port_array, (uint)port_array.Length), nameof(SetSplitDisplaySettings));
        }
        #endregion

        #region colour mode
        public static FunctionSupport IsFineContrastSupported(string serial, string product) => Support(EmCtrlSupportedFineContrast(serial, product));

        public static FineContrast GetFineContrast(string serial, string product)
        {
            var mode = FineContrast.Undefined;
            Check(EmCtrlGetFineContrast(serial, product, ref mode), nameof(GetFineContrast));
            return mode;
        }

        public static void SetFineContrast(string serial, string product, FineContrast mode) { Check(EmCtrlSetFineContrast(serial, product, mode), nameof(SetFineContrast)); }

        public static IReadOnlyCollection<FineContrast> GetAvailableFineContrasts(string serial, string product)
        {
            int count = EmCtrlGetFineContrastCount(serial, product);
            var modes = new List<FineContrast>();
            for (uint index = 0; index < count; index++)
            {
                var mode = FineContrast.Undefined;
                Check(EmCtrlEnumFineContrast(serial, product, index, ref mode), nameof(GetAvailableFineContrasts));
                modes.Add(mode);
            }
            return modes;
        }

        public static FineContrastInformation GetFCInformation(string serial, string product, FineContrast mode)
        {
            var info = new FineContrastInformation();
            Check(EmCtrlGetFCInformation(serial, product, mode, ref info), nameof(GetFCInformation));
            return info;
        }

        public static Dictionary<FineContrast, FineContrastInformation> GetAllFCInformation(string serial, string product)
        {
            return GetAvailableFineContrasts(serial, product).ToDictionary(mode => mode, mode => GetFCInformation(serial, product, mode));
        }

        public static bool IsSupportedFCFunction(string serial, string product, FineContrast fcMode, FCFunction fcFunc) => EmCtrlSupportedFCFunctionExtension(serial, product, fcMode, fcFunc);
        #endregion

        #region brightness, contrast, colour temperature, gamma
        public static FunctionSupport IsBrightnessSupported(string serial, string product) => Support(EmCtrlSupportedBrightness(serial, product));

        public static uint GetBrightnessForStep(string serial, string product)
        {
            uint value = 0;
            Check(EmCtrlGetBrightnessForStep(serial, product, ref value), nameof(GetBrightnessForStep));
            return value;
        }

        public static void SetBrightnessForStep(string serial, string product, uint value) { Check(EmCtrlSetBrightnessForStep(serial, product, value), nameof(SetBrightnessForStep)); }

        /// <summary>
        /// A fraction from 0 to 1.
        /// </summary>
        public static double GetBrightnessForPercentage(string serial, string product)
        {
            double value = 0;
            Check(EmCtrlGetBrightnessForPercentage(serial, product, ref value), nameof(GetBrightnessForPercentage));
            return value;
        }

        public static void SetBrightnessForPercentage(string serial, string product, double value) { Check(EmCtrlSetBrightnessForPercentage(serial, product, value), nameof(SetBrightnessForPercentage)); }

        public static FunctionSupport IsContrastSupported(string serial, string product) => Support(EmCtrlSupportedContrast(serial, product));

        public static (uint Min, uint Max, uint Step) GetContrastRangeForStep(string serial, string product)
        {
            uint max = 0, min = 0, step = 0;
            Check(EmCtrlGetRangeContrastForStep(serial, product, ref max, ref min, ref step), nameof(GetContrastRangeForStep));
            return (min, max, step);
        }

        public static uint GetContrastForStep(string serial, string product)
        {
            uint value = 0;
            Check(EmCtrlGetContrastForStep(serial, product, ref value), nameof(GetContrastForStep));
            return value;
        }

        public static void SetContrastForStep(string serial, string product, uint contrast) { Check(EmCtrlSetContrastForStep(serial, product, contrast), nameof(SetContrastForStep)); }

        /// <summary>
        /// A fraction from 0 to 1 of the contrast range.
        /// </summary>
        public static double GetContrastForPercentage(string serial, string product)
        {
            double value = 0;
            Check(EmCtrlGetContrastForPercentage(serial, product, ref value), nameof(GetContrastForPercentage));
            return value;
        }

        public static void SetContrastForPercentage(string serial, string product, double contrast) { Check(EmCtrlSetContrastForPercentage(serial, product, contrast), nameof(SetContrastForPercentage)); }

        public static FunctionSupport IsColorTemperatureSupported(string serial, string product) => Support(EmCtrlSupportedColorTemperature(serial, product));

        public static uint GetColorTemperature(string serial, string product)
        {
            uint value = 0;
            Check(EmCtrlGetColorTemperature(serial, product, ref value), nameof(GetColorTemperature));
            return value;
        }

        public static void SetColorTemperature(string serial, string product, uint value) { Check(EmCtrlSetColorTemperature(serial, product, value), nameof(SetColorTemperature)); }

        public static FunctionSupport IsGammaSupported(string serial, string product) => Support(EmCtrlSupportedGamma(serial, product));

        public static IReadOnlyCollection<double> GetAvailableGamma(string serial, string product)
        {
            var gammas = new List<double>();
            for (uint index = 0; ; index++)
            {
                double value = 0;
                var error = EmCtrlEnumGamma(serial, product, index, ref value);
                if (error == EmError.EM_NO_MORE_DATA) return gammas;
                Check(error, nameof(GetAvailableGamma));
                gammas.Add(value);
            }
        }

        public static double GetGamma(string serial, string product)
        {
            double value = 0;
            Check(EmCtrlGetGamma(serial, product, ref value), nameof(GetGamma));
            return value;
        }

        public static void SetGamma(string serial, string product, double value) { Check(EmCtrlSetGamma(serial, product, value), nameof(SetGamma)); }
        #endregion

        #region gain
        public static FunctionSupport IsGainSupported(string serial, string product) => Support(EmCtrlSupportedGain(serial, product));

        public static (int Min, int Max) GetGainRange(string serial, string product)
        {
            int min = 0, max = 0;
            Check(EmCtrlGetRangeGain(serial, product, ref min, ref max), nameof(GetGainRange));
            return (min, max);
        }

        public static uint GetGain(string serial, string product, RGBSelector selector)
        {
            uint value = 0;
            Check(EmCtrlGetGain(serial, product, ref value, selector), nameof(GetGain));
            return value;
        }

        public static void SetGain(string serial, string product, uint value, RGBSelector selector) { Check(EmCtrlSetGain(serial, product, value, selector), nameof(SetGain)); }

        public static Gain GetGain(string serial, string product)
        {
            return new Gain(GetGain(serial, product, RGBSelector.Red), GetGain(serial, product, RGBSelector.Green), GetGain(serial, product, RGBSelector.Blue));
        }

        public static void SetGain(string serial, string product, Gain gain)
        {
            SetGain(serial, product, gain.Red, RGBSelector.Red);
            SetGain(serial, product, gain.Green, RGBSelector.Green);
            SetGain(serial, product, gain.Blue, RGBSelector.Blue);
        }

        public static FunctionSupport IsGainDefinitionSupported(string serial, string product) => Support(EmCtrlSupportedGainDefinition(serial, product));

        /// <summary>
        /// The monitor's definitions, without the empty entries of its fixed-size table.
        /// </summary>
        public static IReadOnlyCollection<GainDefinition> GetGainDefinitions(string serial, string product)
        {
            var definitions = new EmCtrlGainDefinition[GainDefinitionCount];
            Check(EmCtrlGetGainDefinition(serial, product, definitions), nameof(GetGainDefinitions));
            return definitions.Where(x => x.red != 0 && x.green != 0 && x.blue != 0)
                .Select(x => new GainDefinition(x.colorTemp, x.red, x.green, x.blue))
                .ToList();
        }
        #endregion

        #region auto EcoView, EcoView Optimizer, EcoView Sense
        public static FunctionSupport IsAutoEcoViewSupported(string serial, string product) => Support(EmCtrlSupportedBrightRegulator(serial, product));

        public static bool GetAutoEcoView(string serial, string product)
        {
            bool on = false;
            Check(EmCtrlGetBrightRegulator(serial, product, ref on), nameof(GetAutoEcoView));
            return on;
        }

        public static void SetAutoEcoView(string serial, string product, bool enabled) { Check(EmCtrlSetBrightRegulator(serial, product, enabled), nameof(SetAutoEcoView)); }

        public static FunctionSupport IsAutoEcoViewSettingsSupported(string serial, string product) => Support(EmCtrlSupportedAutoEcoViewSettings(serial, product));

        public static AutoEcoViewSettings GetAutoEcoViewSettings(string serial, string product)
        {
            var settings = new AutoEcoViewSettings();
            Check(EmCtrlGetAutoEcoViewSettings(serial, product, ref settings), nameof(GetAutoEcoViewSettings));
            return settings;
        }

        public static void SetAutoEcoViewSettings(string serial, string product, AutoEcoViewSettings settings) { Check(EmCtrlSetAutoEcoViewSettings(serial, product, settings), nameof(SetAutoEcoViewSettings)); }

        public static FunctionSupport IsAutoEcoViewSettingsV2Supported(string serial, string product) => Support(EmCtrlSupportedAutoEcoViewSettingsV2(serial, product));

        public static AutoEcoViewSettingsV2 GetAutoEcoViewSettingsV2(string serial, string product)
        {
            var settings = new AutoEcoViewSettingsV2();
            Check(EmCtrlGetAutoEcoViewSettingsV2(serial, product, ref settings), nameof(GetAutoEcoViewSettingsV2));
            return settings;
        }

        public static void SetAutoEcoViewSettingsV2(string serial, string product, AutoEcoViewSettingsV2 settings) { Check(EmCtrlSetAutoEcoViewSettingsV2(serial, product, settings), nameof(SetAutoEcoViewSettingsV2)); }

        public static FunctionSupport IsEcoViewOptimizerSupported(string serial, string product) => Support(EmCtrlSupportedEcoViewOptimizer(serial, product));

        public static bool GetEcoViewOptimizer(string serial, string product)
        {
            bool on = false;
            Check(EmCtrlGetEcoViewOptimizerEnable(serial, product, ref on), nameof(GetEcoViewOptimizer));
            return on;
        }

        public static void SetEcoViewOptimizer(string serial, string product, bool enabled) { Check(EmCtrlSetEcoViewOptimizerEnable(serial, product, enabled), nameof(SetEcoViewOptimizer)); }

        public static bool GetEcoViewOptimizerStatus(string serial, string product)
        {
            bool adjustable = false;
            Check(EmCtrlGetEcoViewOptimizerStatus(serial, product, ref adjustable), nameof(GetEcoViewOptimizerStatus));
            return adjustable;
        }

        public static FunctionSupport IsEcoViewSenseSupported(string serial, string product) => Support(EmCtrlSupportedEcoViewSense(serial, product));

        public static bool GetEcoViewSense(string serial, string product)
        {
            bool on = false;
            Check(EmCtrlGetEcoViewSense(serial, product, ref on), nameof(GetEcoViewSense));
            return on;
        }

        public static void SetEcoViewSense(string serial, string product, bool value) { Check(EmCtrlSetEcoViewSense(serial, product, value), nameof(SetEcoViewSense)); }
        #endregion

        #region audio, power, USB power delivery
        public static FunctionSupport IsAudioVolumeSupporetd(string serial, string product) => Support(EmCtrlSupportedAudioVolume(serial, product));

        public static uint GetAudioVolume(string serial, string product)
        {
            ulong value = 0;
            Check(EmCtrlGetAudioVolume(serial, product, ref value), nameof(GetAudioVolume));
            return (uint)value;
        }

        public static void SetAudioVolume(string serial, string product, uint value) { Check(EmCtrlSetAudioVolume(serial, product, value), nameof(SetAudioVolume)); }

        public static FunctionSupport IsPowerSupported(string serial, string product) => Support(EmCtrlSupportedPower(serial, product));

        public static bool GetPower(string serial, string product)
        {
            bool on = false;
            Check(EmCtrlGetPower(serial, product, ref on), nameof(GetPower));
            return on;
        }

        public static void SetPower(string serial, string product, bool value) { Check(EmCtrlSetPower(serial, product, value), nameof(SetPower)); }

        public static FunctionSupport IsPowerSaveSettingSupported(string serial, string product) => Support(EmCtrlSupportedPowerSaveSetting(serial, product));

        public static bool GetPowerSaveSetting(string serial, string product)
        {
            bool on = false;
            Check(EmCtrlGetPowerSaveSetting(serial, product, ref on), nameof(GetPowerSaveSetting));
            return on;
        }

        public static void SetPowerSaveSetting(string serial, string product, bool value) { Check(EmCtrlSetPowerSaveSetting(serial, product, value), nameof(SetPowerSaveSetting)); }

        public static FunctionSupport IsCompatibilityModeSupported(string serial, string product) => Support(EmCtrlSupportedCompatibilityMode(serial, product));

        public static bool GetCompatibilityMode(string serial, string product)
        {
            bool on = false;
            Check(EmCtrlGetCompatibilityMode(serial, product, ref on), nameof(GetCompatibilityMode));
            return on;
        }

        public static void SetCompatibilityMode(string serial, string product, bool value) { Check(EmCtrlSetCompatibilityMode(serial, product, value), nameof(SetCompatibilityMode)); }

        public static FunctionSupport IsUSBPowerDeliveryTypeSupported(string serial, string product) => Support(EmCtrlSupportedUSBPowerDelivery(serial, product));

        public static USBPowerDelivery GetUSBPowerDeliveryType(string serial, string product)
        {
            var type = USBPowerDelivery.Normal;
            Check(EmCtrlGetUSBPowerDelivery(serial, product, ref type), nameof(GetUSBPowerDeliveryType));
            return type;
        }
        #endregion

        #region OSD and key lock
        /// <summary>
        /// Returns the key-lock state, which HideIndicatorOSD takes back.
        /// </summary>
        public static KeyLockState ShowIndicatorOSD(string serial, string product)
        {
            var state = KeyLockState.Off;
            Check(EmCtrlShowIndicatorOSD(serial, product, ref state), nameof(ShowIndicatorOSD));
            return state;
        }

        public static void HideIndicatorOSD(string serial, string product, KeyLockState key_lock_state) { Check(EmCtrlHideIndicatorOSD(serial, product, key_lock_state), nameof(HideIndicatorOSD)); }

        public static FunctionSupport IsKeyLockSupported(string serial, string product) => Support(EmCtrlSupportedKeyLockSetting(serial, product));

        public static KeyLockState GetKeyLockState(string serial, string product)
        {
            var state = KeyLockState.Off;
            Check(EmCtrlGetKeyLockState(serial, product, ref state), nameof(GetKeyLockState));
            return state;
        }

        public static void SetKeyLockState(string serial, string product, KeyLockState state) { Check(EmCtrlSetKeyLockState(serial, product, state), nameof(SetKeyLockState)); }
        #endregion

        #region panel luminance and brightness table
        public static FunctionSupport IsFactoryPanelLuminanceSupported(string serial, string product) => Support(EmCtrlSupportedFactoryPanelLuminance(serial, product));

        public static FactoryPanelLuminance GetFactoryPanelLuminance(string serial, string product)
        {
            var luminance = new EmCtrlFactoryPanelLuminance();
            Check(EmCtrlGetFactoryPanelLuminance(serial, product, ref luminance), nameof(GetFactoryPanelLuminance));
            return new FactoryPanelLuminance(luminance.red, luminance.green, luminance.blue, null);
        }

        public static BrightnessCurveType GetBrightnessCurveType(string serial, string product)
        {
            var type = BrightnessCurveType.Linear;
            Check(EmCtrlGetBrightnessCurveType(serial, product, ref type), nameof(GetBrightnessCurveType));
            return type;
        }

        public static FunctionSupport IsBrightnessTableSupported(string serial, string product) => Support(EmCtrlSupportedBrightnessTable(serial, product));

        /// <summary>
        /// Luminance per brightness step, as a fraction of the luminance at the last step.
        /// </summary>
        public static Dictionary<uint, double> GetBrightnessTable(string serial, string product)
        {
            var table = new uint[BrightnessTableCapacity];
            uint size = (uint)table.Length;
            Check(EmCtrlGetBrightnessTable(serial, product, table, ref size), nameof(GetBrightnessTable));
            double last = table[size - 1];
            return Enumerable.Range(0, (int)size).ToDictionary(index => (uint)index, index => table[index] / last);
        }
        #endregion
    }
}
