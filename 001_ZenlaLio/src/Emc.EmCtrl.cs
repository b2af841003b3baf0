using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ZenlaLio
{
    /// <summary>
    /// The EmCtrl* functions of the native emc64 library. Every per-monitor function takes the
    /// serial and product first; bool is a 4-byte BOOL, every enum 32-bit.
    /// </summary>
    partial class Emc
    {
        const string EMC64 = "emc64";

        [StructLayout(LayoutKind.Sequential)]
        struct EmCtrlSplitDisplaySettings
        {
            public int layout, position, size;
            public uint usbWindow, soundWindow;
        }

        [StructLayout(LayoutKind.Sequential)]
        struct EmCtrlFactoryPanelLuminance
        {
            public double red, green, blue;
        }

        [StructLayout(LayoutKind.Sequential)]
        struct EmCtrlGainDefinition
        {
            public uint colorTemp, red, green, blue;
        }

        const int GainDefinitionCount = 25;
        const int SplitDisplayPortCount = 4;
        const int BrightnessTableCapacity = 201;

        [DllImport(EMC64)] static extern uint EmCtrlGetVersion();
        [DllImport(EMC64)] static extern EmError EmCtrlSetThreadUnsafeOption(bool unsafe_);
        [DllImport(EMC64)] static extern uint EmCtrlFind(int[] pass, uint pass_size);
        [DllImport(EMC64)] static extern EmError EmCtrlRelease();
        [DllImport(EMC64)] static extern EmError EmCtrlGetSerialProduct(uint index, StringBuilder serial, StringBuilder product);
        [DllImport(EMC64)] static extern EmError EmCtrlSave(string s, string p, SaveParameter parameter);
        [DllImport(EMC64)] static extern EmError EmCtrlReset(string s, string p, ResetParameter parameter);

        [DllImport(EMC64)] static extern bool EmCtrlSupportedInputPort(string s, string p);
        [DllImport(EMC64)] static extern EmError EmCtrlGetInputPort(string s, string p, ref InputPort port);
        [DllImport(EMC64)] static extern EmError EmCtrlSetInputPort(string s, string p, InputPort port);
        [DllImport(EMC64)] static extern EmError EmCtrlGetPortName(string s, string p, InputPort port, StringBuilder name, ref uint size);
        [DllImport(EMC64)] static extern bool EmCtrlSupportedInputSignalMode(string s, string p);
        [DllImport(EMC64)] static extern EmError EmCtrlGetInputSignalMode(string s, string p, ref InputSignalMode mode);

        [DllImport(EMC64)] static extern bool EmCtrlSupportedSplitDisplayMode(string s, string p);
        [DllImport(EMC64)] static extern EmError EmCtrlGetSplitDisplayMode(string s, string p, ref SplitDisplayMode mode);
        [DllImport(EMC64)] static extern EmError EmCtrlSetSplitDisplayMode(string s, string p, SplitDisplayMode mode);
        [DllImport(EMC64)] static extern bool EmCtrlSupportedSplitDisplaySettings(string s, string p);
        [DllImport(EMC64)] static extern EmError EmCtrlGetSupportedSplitDisplayLayout(string s, string p, SplitDisplayMode mode, ref uint layout_flags);
        [DllImport(EMC64)] static extern EmError EmCtrlSetSplitDisplaySettings(string s, string p, SplitDisplayMode mode, EmCtrlSplitDisplaySettings settings, int[] ports, uint port_count);
        [DllImport(EMC64)] static extern EmError EmCtrlGetSplitDisplaySettings(string s, string p, SplitDisplayMode mode, ref EmCtrlSplitDisplaySettings settings, [Out] int[] ports, ref uint port_count);
        [DllImport(EMC64)] static extern bool EmCtrlSupportedSplitDisplaySettingsUSBWindow(string s, string p);
        [DllImport(EMC64)] static extern bool EmCtrlSupportedEnableWholeWindowColorSetting(string s, string p);
        [DllImport(EMC64)] static extern EmError EmCtrlGetEnableWholeWindowColorSetting(string s, string p, ref bool on);
        [DllImport(EMC64)] static extern EmError EmCtrlSetEnableWholeWindowColorSetting(string s, string p, bool on);
        [DllImport(EMC64)] static extern bool EmCtrlSupportedEVActiveWindow(string s, string p);
        [DllImport(EMC64)] static extern EmError EmCtrlGetEVActiveWindow(string s, string p, ref EVActiveWindow window);
        [DllImport(EMC64)] static extern EmError EmCtrlSetEVActiveWindow(string s, string p, EVActiveWindow window);

        [DllImport(EMC64)] static extern bool EmCtrlSupportedFineContrast(string s, string p);
        [DllImport(EMC64)] static extern int EmCtrlGetFineContrastCount(string s, string p);
        [DllImport(EMC64)] static extern EmError EmCtrlEnumFineContrast(string s, string p, uint index, ref FineContrast mode);
        [DllImport(EMC64)] static extern EmError EmCtrlGetFCInformation(string s, string p, FineContrast mode, ref FineContrastInformation info);
        [DllImport(EMC64)] static extern EmError EmCtrlGetFineContrast(string s, string p, ref FineContrast mode);
        [DllImport(EMC64)] static extern EmError EmCtrlSetFineContrast(string s, string p, FineContrast mode);
        [DllImport(EMC64)] static extern bool EmCtrlSupportedFCFunctionExtension(string s, string p, FineContrast mode, FCFunction function);

        [DllImport(EMC64)] static extern bool EmCtrlSupportedBrightness(string s, string p);
        [DllImport(EMC64)] static extern EmError EmCtrlGetBrightnessForStep(string s, string p, ref uint v);
        [DllImport(EMC64)] static extern EmError EmCtrlSetBrightnessForStep(string s, string p, uint v);
        [DllImport(EMC64)] static extern EmError EmCtrlGetBrightnessForPercentage(string s, string p, ref double v);
        [DllImport(EMC64)] static extern EmError EmCtrlSetBrightnessForPercentage(string s, string p, double v);
        [DllImport(EMC64)] static extern bool EmCtrlSupportedContrast(string s, string p);
        [DllImport(EMC64)] static extern EmError EmCtrlGetRangeContrastForStep(string s, string p, ref uint max, ref uint min, ref uint step);
        [DllImport(EMC64)] static extern EmError EmCtrlGetContrastForStep(string s, string p, ref uint v);
        [DllImport(EMC64)] static extern EmError EmCtrlSetContrastForStep(string s, string p, uint v);
        [DllImport(EMC64)] static extern EmError EmCtrlGetContrastForPercentage(string s, string p, ref double v);
        [DllImport(EMC64)] static extern EmError EmCtrlSetContrastForPercentage(string s, string p, double v);
        [DllImport(EMC64)] static extern bool EmCtrlSupportedColorTemperature(string s, string p);
        [DllImport(EMC64)] static extern EmError EmCtrlGetColorTemperature(string s, string p, ref uint v);
        [DllImport(EMC64)] static extern EmError EmCtrlSetColorTemperature(string s, string p, uint v);
        [DllImport(EMC64)] static extern bool EmCtrlSupportedGamma(string s, string p);
        [DllImport(EMC64)] static extern EmError EmCtrlEnumGamma(string s, string p, uint index, ref double v);
        [DllImport(EMC64)] static extern EmError EmCtrlGetGamma(string s, string p, ref double v);
        [DllImport(EMC64)] static extern EmError EmCtrlSetGamma(string s, string p, double v);
        [DllImport(EMC64)] static extern bool EmCtrlSupportedGain(string s, string p);
        [DllImport(EMC64)] static extern EmError EmCtrlGetRangeGain(string s, string p, ref int min, ref int max);
        [DllImport(EMC64)] static extern EmError EmCtrlGetGain(string s, string p, ref uint v, RGBSelector rgb);
        [DllImport(EMC64)] static extern EmError EmCtrlSetGain(string s, string p, uint v, RGBSelector rgb);
        [DllImport(EMC64)] static extern bool EmCtrlSupportedGainDefinition(string s, string p);
        [DllImport(EMC64)] static extern EmError EmCtrlGetGainDefinition(string s, string p, [Out] EmCtrlGainDefinition[] definitions);

        [DllImport(EMC64)] static extern bool EmCtrlSupportedBrightRegulator(string s, string p);
        [DllImport(EMC64)] static extern EmError EmCtrlGetBrightRegulator(string s, string p, ref bool on);
        [DllImport(EMC64)] static extern EmError EmCtrlSetBrightRegulator(string s, string p, bool on);
        [DllImport(EMC64)] static extern bool EmCtrlSupportedAutoEcoViewSettings(string s, string p);
        [DllImport(EMC64)] static extern EmError EmCtrlGetAutoEcoViewSettings(string s, string p, ref AutoEcoViewSettings settings);
        [DllImport(EMC64)] static extern EmError EmCtrlSetAutoEcoViewSettings(string s, string p, AutoEcoViewSettings settings);
        [DllImport(EMC64)] static extern bool EmCtrlSupportedAutoEcoViewSettingsV2(string s, string p);
        [DllImport(EMC64)] static extern EmError EmCtrlGetAutoEcoViewSettingsV2(string s, string p, ref AutoEcoViewSettingsV2 settings);
        [DllImport(EMC64)] static extern EmError EmCtrlSetAutoEcoViewSettingsV2(string s, string p, AutoEcoViewSettingsV2 settings);
        [DllImport(EMC64)] static extern bool EmCtrlSupportedEcoViewOptimizer(string s, string p);
        [DllImport(EMC64)] static extern EmError EmCtrlGetEcoViewOptimizerEnable(string s, string p, ref bool on);
        [DllImport(EMC64)] static extern EmError EmCtrlSetEcoViewOptimizerEnable(string s, string p, bool on);
        [DllImport(EMC64)] static extern EmError EmCtrlGetEcoViewOptimizerStatus(string s, string p, ref bool adjustable);
        [DllImport(EMC64)] static extern bool EmCtrlSupportedEcoViewSense(string s, string p);
        [DllImport(EMC64)] static extern EmError EmCtrlGetEcoViewSense(string s, string p, ref bool on);
        [DllImport(EMC64)] static extern EmError EmCtrlSetEcoViewSense(string s, string p, bool on);

        [DllImport(EMC64)] static extern bool EmCtrlSupportedAudioVolume(string s, string p);
        [DllImport(EMC64)] static extern EmError EmCtrlGetAudioVolume(string s, string p, ref ulong v);
        [DllImport(EMC64)] static extern EmError EmCtrlSetAudioVolume(string s, string p, ulong v);
        [DllImport(EMC64)] static extern bool EmCtrlSupportedPower(string s, string p);
        [DllImport(EMC64)] static extern EmError EmCtrlGetPower(string s, string p, ref bool on);
        [DllImport(EMC64)] static extern EmError EmCtrlSetPower(string s, string p, bool on);
        [DllImport(EMC64)] static extern bool EmCtrlSupportedPowerSaveSetting(string s, string p);
        [DllImport(EMC64)] static extern EmError EmCtrlGetPowerSaveSetting(string s, string p, ref bool on);
        [DllImport(EMC64)] static extern EmError EmCtrlSetPowerSaveSetting(string s, string p, bool on);
        [DllImport(EMC64)] static extern bool EmCtrlSupportedCompatibilityMode(string s, string p);
        [DllImport(EMC64)] static extern EmError EmCtrlGetCompatibilityMode(string s, string p, ref bool on);
        [DllImport(EMC64)] static extern EmError EmCtrlSetCompatibilityMode(string s, string p, bool on);
        [DllImport(EMC64)] static extern bool EmCtrlSupportedUSBPowerDelivery(string s, string p);
        [DllImport(EMC64)] static extern EmError EmCtrlGetUSBPowerDelivery(string s, string p, ref USBPowerDelivery type);
        [DllImport(EMC64)] static extern bool EmCtrlSupportedKeyLockSetting(string s, string p);
        [DllImport(EMC64)] static extern EmError EmCtrlGetKeyLockState(string s, string p, ref KeyLockState state);
        [DllImport(EMC64)] static extern EmError EmCtrlSetKeyLockState(string s, string p, KeyLockState state);
        [DllImport(EMC64)] static extern EmError EmCtrlShowIndicatorOSD(string s, string p, ref KeyLockState state);
        [DllImport(EMC64)] static extern EmError EmCtrlHideIndicatorOSD(string s, string p, KeyLockState state);
        [DllImport(EMC64)] static extern bool EmCtrlSupportedFactoryPanelLuminance(string s, string p);
        [DllImport(EMC64)] static extern EmError EmCtrlGetFactoryPanelLuminance(string s, string p, ref EmCtrlFactoryPanelLuminance luminance);
        [DllImport(EMC64)] static extern EmError EmCtrlGetBrightnessCurveType(string s, string p, ref BrightnessCurveType type);
        [DllImport(EMC64)] static extern bool EmCtrlSupportedBrightnessTable(string s, string p);
        [DllImport(EMC64)] static extern EmError EmCtrlGetBrightnessTable(string s, string p, [Out] uint[] table, ref uint size);
    }
}
