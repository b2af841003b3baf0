using System;
using System.Runtime.InteropServices;
using System.Text;
using EmError = ScreenInStyle.Libs.Emerror.NativeMethods.EmError;

namespace ScreenInStyle.Libs.Libemc
{
    /// <summary>
    /// Monitor control library (emc64). Every per-monitor call addresses the monitor by serial and
    /// product; getters fill a ref argument, EmCtrlSupported* answer as a 4-byte BOOL. ZenlaLio.Emc
    /// calls the same exports.
    /// </summary>
    public static class NativeMethods
    {
        private const string DllName = "emc64";

        #region Enums

        public enum EmCtrlCommunicationPass
        {
            EMC_FIND_USB = 1,
        }

        /// <summary>
        /// Colour mode ids of the library; values outside the named ones pass through as numbers.
        /// </summary>
        public enum EmCtrlFineContrast
        {
            EMC_FC_UNDEFINED = -1,
            EMC_FC_TEXT = 0,
            EMC_FC_MOVIE = 2,
            EMC_FC_SRGB = 4,
            EMC_FC_DICOMCB = 8,
            EMC_FC_REC709 = 18,
            EMC_FC_DCI = 21,
            EMC_FC_USER1 = 22,
            EMC_FC_USER2 = 23,
            EMC_FC_PAPER = 34,
            EMC_FC_ECO = 36,
            EMC_FC_DISPLAY_P3 = 52,
        }

        public enum EmCtrlFCFunction
        {
            EMC_FC_FUNCTION_AUTO_ECOVIEW = 0,
            EMC_FC_FUNCTION_ECOVIEW_OPTIMIZER2 = 1,
            EMC_FC_FUNCTION_BRIGHTNESS = 2,
            EMC_FC_FUNCTION_CONTRAST = 3,
            EMC_FC_FUNCTION_COLORTEMP = 4,
            EMC_FC_FUNCTION_GAMMA = 5,
            EXTENSION_ECOVIEW_SENSE = 6,
        }

        /// <summary>
        /// 32-bit: port arrays are written with Marshal.WriteInt32.
        /// </summary>
        public enum EmCtrlInputPort
        {
            EMC_IP_UNDEFINED = 0,
            EMC_IP_DSUB1 = 1,
            EMC_IP_DSUB2 = 2,
            EMC_IP_DVI1 = 3,
            EMC_IP_DVI2 = 4,
            EMC_IP_DP1 = 5,
            EMC_IP_DP2 = 6,
            EMC_IP_HDMI1 = 7,
            EMC_IP_HDMI2 = 8,
        }

        public enum EmCtrlInputSignalMode
        {
            EMC_ISM_UNKNOWN = 0,
        }

        public enum EmCtrlSplitDisplayMode
        {
            EMC_SPLIT_DISPLAY_MODE_SINGLE = 0,
            EMC_SPLIT_DISPLAY_MODE_PINP = 1,
            EMC_SPLIT_DISPLAY_MODE_2PBYP = 2,
            EMC_SPLIT_DISPLAY_MODE_3PBYP = 3,
            EMC_SPLIT_DISPLAY_MODE_4PBYP = 4,
        }

        /// <summary>
        /// Bit mask of layouts; EmCtrlGetSupportedSplitDisplayLayout returns the allowed bits.
        /// </summary>
        [Flags]
        public enum EmCtrlSplitDisplayLayout
        {
        }

        public enum EmCtrlSplitDisplayPosition
        {
        }

        public enum EmCtrlSplitDisplaySize
        {
        }

        /// <summary>
        /// Window 1 to 4 are 0 to 3, the same numbers as the capability's screen positions.
        /// </summary>
        public enum EmCtrlEVActiveWindow
        {
            EMC_EV_ACTIVEWINDOW_WINDOW_1 = 0,
            EMC_EV_ACTIVEWINDOW_WINDOW_2 = 1,
            EMC_EV_ACTIVEWINDOW_WINDOW_3 = 2,
            EMC_EV_ACTIVEWINDOW_WINDOW_4 = 3,
        }

        public enum EmCtrlKeyLockState
        {
            EMC_KEYLOCK_OFF = 0,
        }

        public enum EmCtrlEcoViewSenseSensitivity
        {
            EMC_EVSENSE_SENSITIVITY_1 = 0,
        }

        public enum EmCtrlEcoViewSenseTimeIndex
        {
            EMC_EVSENSE_TIME_5SEC = 0,
        }

        public enum EmCtrlEcoViewSensePowerState
        {
            EMC_EVSENSE_POWERSTATE_ABSENSE = 1,
            EMC_EVSENSE_POWERSTATE_RESERVED = 2,
        }

        public enum EmCtrlRGBParameter
        {
            EMC_PARAM_R = 0,
            EMC_PARAM_G = 1,
            EMC_PARAM_B = 2,
        }

        public enum EmCtrlSaveParameter
        {
            EMC_SAVE_COLOR = 0,
            EMC_SAVE_AUDIO_SETTING = 1,
            EMC_SAVE_ECOVIEWSENSE = 2,
            EMC_SAVE_ECOVIEWSENSE_SETTING = 3,
            EMC_SAVE_PINP_PBYP = 4,
        }

        public enum EmCtrlResetParameter
        {
            EMC_RESET_COLOR = 0,
        }

        public enum EmCtrlUSBPowerDelivery
        {
            EMC_USBPOWERDELIVERY_NORMAL = 0,
            EMC_USBPOWERDELIVERY_HIGH = 1,
        }

        public enum EmCtrlDPVersion
        {
            EMC_DP_VERSION_1_1 = 0,
            EMC_DP_VERSION_1_2 = 1,
        }

        /// <summary>
        /// 0 is a linear curve.
        /// </summary>
        public enum EmCtrlBrightnessCurveType
        {
            EMC_BRIGHTNESS_CURVE_CURVED = 1,
        }

        /// <summary>
        /// Dark 0, standard 1, bright 2; only cast to and from the app's levels.
        /// </summary>
        public enum EmCtrlAutoEcoViewAmbientLightLevel
        {
        }

        #endregion

        #region Structs

        [StructLayout(LayoutKind.Sequential)]
        public struct EMC_FC_INFORMATION
        {
            public bool flgBrightness;
            public bool flgContrast;
            public bool flgColortemperature;
            public bool flgGamma;
            public bool flgSaturation;
            public bool flgHue;
            public bool flgGain;
            public bool flgEXContrast;
            public bool flgSharpness;
            public bool flgBlackLevel;
            public bool flg6ColorsAdjustment;
            public bool flgReset;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct EMC_USAGETIME
        {
            public uint usageHour;
            public uint usageMinute;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct EmCtrlFactoryPanelLuminance
        {
            public double red;
            public double green;
            public double blue;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct EmCtrlGainDefinition
        {
            public uint colorTemp;
            public uint red;
            public uint green;
            public uint blue;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct EmCtrlSplitDisplaySettings
        {
            public EmCtrlSplitDisplayLayout layout;
            public EmCtrlSplitDisplayPosition position;
            public EmCtrlSplitDisplaySize size;
            public uint usbWindow;
            public uint soundWindow;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct EmCtrlAutoEcoViewSettings
        {
            public ushort maxPointBrightness;
            public EmCtrlAutoEcoViewAmbientLightLevel maxPointAmbientLightLevel;
            public ushort minPointBrightness;
            public EmCtrlAutoEcoViewAmbientLightLevel minPointAmbientLightLevel;
            public ushort inflectionPointBrightness;
            public ushort inflectionPointAmbientLight;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct EmCtrlAutoEcoViewSettingsV2
        {
            public ushort brightPointBrightness;
            public ushort brightPointAmbientLight;
            public ushort darkPointBrightness;
            public ushort darkPointAmbientLight;
        }

        #endregion

        #region Session

        /// <summary>
        /// Returns the number of monitors found; ids 0 to count-1 then name them.
        /// </summary>
        [DllImport(DllName)]
        public static extern uint EmCtrlFind(EmCtrlCommunicationPass[] pass, uint passSize);

        [DllImport(DllName)]
        public static extern EmError EmCtrlRelease();

        [DllImport(DllName)]
        public static extern EmError EmCtrlSetThreadUnsafeOption(bool threadUnsafe);

        [DllImport(DllName)]
        public static extern EmError EmCtrlGetSerialProduct(uint id, StringBuilder serial, StringBuilder product);

        [DllImport(DllName)]
        public static extern EmError EmCtrlGetHIDHandle(string serial, string product, ref IntPtr handle);

        [DllImport(DllName)]
        public static extern EmError EmCtrlSave(string serial, string product, EmCtrlSaveParameter parameter);

        [DllImport(DllName)]
        public static extern EmError EmCtrlReset(string serial, string product, EmCtrlResetParameter parameter);

        #endregion

        #region Colour mode

        [DllImport(DllName)]
        public static extern bool EmCtrlSupportedFineContrast(string serial, string product);

        [DllImport(DllName)]
        public static extern EmError EmCtrlGetFineContrast(string serial, string product, ref EmCtrlFineContrast fineContrast);

        [DllImport(DllName)]
        public static extern EmError EmCtrlSetFineContrast(string serial, string product, EmCtrlFineContrast fineContrast);

        [DllImport(DllName)]
        public static extern int EmCtrlGetFineContrastCount(string serial, string product);

        [DllImport(DllName)]
        public static extern EmError EmCtrlEnumFineContrast(string serial, string product, uint index, ref EmCtrlFineContrast fineContrast);

        /// <summary>
        /// Buffer size in characters that a colour mode name needs; 0 when the monitor has no names.
        /// </summary>
        [DllImport(DllName)]
        public static extern uint EmCtrlGetFineContrastNameSize(string serial, string product);

        [DllImport(DllName)]
        public static extern EmError EmCtrlGetFineContrastName(string serial, string product, EmCtrlFineContrast fineContrast, StringBuilder name, uint size);

        [DllImport(DllName)]
        public static extern bool EmCtrlSupportedFineContrastSkip(string serial, string product);

        [DllImport(DllName)]
        public static extern EmError EmCtrlGetFineContrastSkip(string serial, string product, EmCtrlFineContrast fineContrast, ref bool skip);

        [DllImport(DllName)]
        public static extern EmError EmCtrlGetFCInformation(string serial, string product, EmCtrlFineContrast fineContrast, ref EMC_FC_INFORMATION information);

        [DllImport(DllName)]
        public static extern bool EmCtrlSupportedFCFunctionExtension(string serial, string product, EmCtrlFineContrast fineContrast, EmCtrlFCFunction function);

        #endregion

        #region Brightness, contrast, colour temperature, gamma, gain

        [DllImport(DllName)]
        public static extern bool EmCtrlSupportedBrightness(string serial, string product);

        [DllImport(DllName)]
        public static extern EmError EmCtrlGetBrightnessForStep(string serial, string product, ref uint value);

        [DllImport(DllName)]
        public static extern EmError EmCtrlSetBrightnessForStep(string serial, string product, uint value);

        /// <summary>
        /// Percentages are fractions from 0.0 to 1.0.
        /// </summary>
        [DllImport(DllName)]
        public static extern EmError EmCtrlGetBrightnessForPercentage(string serial, string product, ref double value);

        [DllImport(DllName)]
        public static extern EmError EmCtrlSetBrightnessForPercentage(string serial, string product, double value);

        [DllImport(DllName)]
        public static extern bool EmCtrlSupportedContrast(string serial, string product);

        /// <summary>
        /// The maximum comes first.
        /// </summary>
        [DllImport(DllName)]
        public static extern EmError EmCtrlGetRangeContrastForStep(string serial, string product, ref uint max, ref uint min, ref uint step);

        [DllImport(DllName)]
        public static extern EmError EmCtrlGetContrastForStep(string serial, string product, ref uint value);

        [DllImport(DllName)]
        public static extern EmError EmCtrlSetContrastForStep(string serial, string product, uint value);

        [DllImport(DllName)]
        public static extern EmError EmCtrlGetContrastForPercentage(string serial, string product, ref double value);

        [DllImport(DllName)]
        public static extern EmError EmCtrlSetContrastForPercentage(string serial, string product, double value);

        [DllImport(DllName)]
        public static extern bool EmCtrlSupportedColorTemperature(string serial, string product);

        [DllImport(DllName)]
        public static extern EmError EmCtrlGetColorTemperature(string serial, string product, ref uint value);

        [DllImport(DllName)]
        public static extern EmError EmCtrlSetColorTemperature(string serial, string product, uint value);

        [DllImport(DllName)]
        public static extern bool EmCtrlSupportedGamma(string serial, string product);

        /// <summary>
        /// Gives the gamma at index; EM_NO_MORE_DATA past the last one.
        /// </summary>
        [DllImport(DllName)]
        public static extern EmError EmCtrlEnumGamma(string serial, string product, uint index, ref double value);

        [DllImport(DllName)]
        public static extern EmError EmCtrlGetGamma(string serial, string product, ref double value);

        [DllImport(DllName)]
        public static extern EmError EmCtrlSetGamma(string serial, string product, double value);

        [DllImport(DllName)]
        public static extern bool EmCtrlSupportedGain(string serial, string product);

        [DllImport(DllName)]
        public static extern EmError EmCtrlGetRangeGain(string serial, string product, ref int min, ref int max);

        [DllImport(DllName)]
        public static extern EmError EmCtrlGetGain(string serial, string product, ref uint value, EmCtrlRGBParameter rgb);

        [DllImport(DllName)]
        public static extern EmError EmCtrlSetGain(string serial, string product, uint value, EmCtrlRGBParameter rgb);

        [DllImport(DllName)]
        public static extern bool EmCtrlSupportedGainDefinition(string serial, string product);

        /// <summary>
        /// Fills 25 EmCtrlGainDefinition entries at buffer.
        /// </summary>
        [DllImport(DllName)]
        public static extern EmError EmCtrlGetGainDefinition(string serial, string product, IntPtr buffer);

        [DllImport(DllName)]
        public static extern bool EmCtrlSupportedOutsidePhotoSensorAD(string serial, string product);

        [DllImport(DllName)]
        public static extern EmError EmCtrlGetOutsidePhotoSensorAD(string serial, string product, ref uint value);

        [DllImport(DllName)]
        public static extern bool EmCtrlSupportedFactoryPanelLuminance(string serial, string product);

        [DllImport(DllName)]
        public static extern EmError EmCtrlGetFactoryPanelLuminance(string serial, string product, ref EmCtrlFactoryPanelLuminance luminance);

        [DllImport(DllName)]
        public static extern bool EmCtrlSupportedBrightnessTable(string serial, string product);

        /// <summary>
        /// table holds size 32-bit entries; size comes back as the number written.
        /// </summary>
        [DllImport(DllName)]
        public static extern EmError EmCtrlGetBrightnessTable(string serial, string product, IntPtr table, ref uint size);

        [DllImport(DllName)]
        public static extern EmError EmCtrlGetBrightnessCurveType(string serial, string product, ref EmCtrlBrightnessCurveType curveType);

        #endregion

        #region EcoView

        [DllImport(DllName)]
        public static extern bool EmCtrlSupportedBrightRegulator(string serial, string product);

        [DllImport(DllName)]
        public static extern EmError EmCtrlGetBrightRegulator(string serial, string product, ref bool value);

        [DllImport(DllName)]
        public static extern EmError EmCtrlSetBrightRegulator(string serial, string product, bool value);

        [DllImport(DllName)]
        public static extern bool EmCtrlSupportedAutoEcoViewSettings(string serial, string product);

        [DllImport(DllName)]
        public static extern EmError EmCtrlGetAutoEcoViewSettings(string serial, string product, ref EmCtrlAutoEcoViewSettings settings);

        [DllImport(DllName)]
        public static extern EmError EmCtrlSetAutoEcoViewSettings(string serial, string product, EmCtrlAutoEcoViewSettings settings);

        [DllImport(DllName)]
        public static extern bool EmCtrlSupportedAutoEcoViewSettingsV2(string serial, string product);

        [DllImport(DllName)]
        public static extern EmError EmCtrlGetAutoEcoViewSettingsV2(string serial, string product, ref EmCtrlAutoEcoViewSettingsV2 settings);

        [DllImport(DllName)]
        public static extern EmError EmCtrlSetAutoEcoViewSettingsV2(string serial, string product, EmCtrlAutoEcoViewSettingsV2 settings);

        [DllImport(DllName)]
        public static extern bool EmCtrlSupportedEcoViewOptimizer(string serial, string product);

        [DllImport(DllName)]
        public static extern EmError EmCtrlGetEcoViewOptimizerEnable(string serial, string product, ref bool value);

        [DllImport(DllName)]
        public static extern EmError EmCtrlSetEcoViewOptimizerEnable(string serial, string product, bool value);

        [DllImport(DllName)]
        public static extern EmError EmCtrlGetEcoViewOptimizerStatus(string serial, string product, ref bool value);

        [DllImport(DllName)]
        public static extern bool EmCtrlSupportedEcoViewSense(string serial, string product);

        [DllImport(DllName)]
        public static extern EmError EmCtrlGetEcoViewSense(string serial, string product, ref bool value);

        [DllImport(DllName)]
        public static extern EmError EmCtrlSetEcoViewSense(string serial, string product, bool value);

        [DllImport(DllName)]
        public static extern bool EmCtrlSupportedEcoViewSenseSensitivity(string serial, string product);

        [DllImport(DllName)]
        public static extern EmError EmCtrlGetEcoViewSenseSensitivity(string serial, string product, ref EmCtrlEcoViewSenseSensitivity value);

        [DllImport(DllName)]
        public static extern EmError EmCtrlSetEcoViewSenseSensitivity(string serial, string product, EmCtrlEcoViewSenseSensitivity value);

        [DllImport(DllName)]
        public static extern bool EmCtrlSupportedEcoViewSenseTimeIndex(string serial, string product);

        [DllImport(DllName)]
        public static extern EmError EmCtrlGetEcoViewSenseTimeIndex(string serial, string product, ref EmCtrlEcoViewSenseTimeIndex value);

        [DllImport(DllName)]
        public static extern EmError EmCtrlSetEcoViewSenseTimeIndex(string serial, string product, EmCtrlEcoViewSenseTimeIndex value);

        [DllImport(DllName)]
        public static extern bool EmCtrlSupportedEcoViewSensePowerState(string serial, string product);

        [DllImport(DllName)]
        public static extern EmError EmCtrlGetEcoViewSensePowerState(string serial, string product, ref EmCtrlEcoViewSensePowerState value);

        #endregion

        #region Power, OSD, audio, misc

        [DllImport(DllName)]
        public static extern bool EmCtrlSupportedPower(string serial, string product);

        [DllImport(DllName)]
        public static extern EmError EmCtrlGetPower(string serial, string product, ref bool value);

        [DllImport(DllName)]
        public static extern EmError EmCtrlSetPower(string serial, string product, bool value);

        [DllImport(DllName)]
        public static extern bool EmCtrlSupportedInputSignalMode(string serial, string product);

        [DllImport(DllName)]
        public static extern EmError EmCtrlGetInputSignalMode(string serial, string product, ref EmCtrlInputSignalMode value);

        [DllImport(DllName)]
        public static extern bool EmCtrlSupportedPowerSaveSetting(string serial, string product);

        [DllImport(DllName)]
        public static extern EmError EmCtrlGetPowerSaveSetting(string serial, string product, ref bool value);

        [DllImport(DllName)]
        public static extern EmError EmCtrlSetPowerSaveSetting(string serial, string product, bool value);

        [DllImport(DllName)]
        public static extern bool EmCtrlSupportedCompatibilityMode(string serial, string product);

        [DllImport(DllName)]
        public static extern EmError EmCtrlGetCompatibilityMode(string serial, string product, ref bool value);

        [DllImport(DllName)]
        public static extern EmError EmCtrlSetCompatibilityMode(string serial, string product, bool value);

        [DllImport(DllName)]
        public static extern bool EmCtrlSupportedKeyLockSetting(string serial, string product);

        [DllImport(DllName)]
        public static extern EmError EmCtrlGetKeyLockState(string serial, string product, ref EmCtrlKeyLockState value);

        [DllImport(DllName)]
        public static extern EmError EmCtrlSetKeyLockState(string serial, string product, EmCtrlKeyLockState value);

        /// <summary>
        /// Shows the indicator OSD and gives back the key lock state to restore on hide.
        /// </summary>
        [DllImport(DllName)]
        public static extern EmError EmCtrlShowIndicatorOSD(string serial, string product, ref EmCtrlKeyLockState keyLockState);

        [DllImport(DllName)]
        public static extern EmError EmCtrlHideIndicatorOSD(string serial, string product, EmCtrlKeyLockState keyLockState);

        [DllImport(DllName)]
        public static extern bool EmCtrlSupportedUsageTime(string serial, string product);

        [DllImport(DllName)]
        public static extern EmError EmCtrlGetUsageTime(string serial, string product, ref EMC_USAGETIME value);

        [DllImport(DllName)]
        public static extern bool EmCtrlSupportedAudioVolume(string serial, string product);

        [DllImport(DllName)]
        public static extern EmError EmCtrlGetAudioVolume(string serial, string product, ref ulong value);

        [DllImport(DllName)]
        public static extern EmError EmCtrlSetAudioVolume(string serial, string product, ulong value);

        [DllImport(DllName)]
        public static extern bool EmCtrlSupportedUSBPowerDelivery(string serial, string product);

        [DllImport(DllName)]
        public static extern EmError EmCtrlGetUSBPowerDelivery(string serial, string product, ref EmCtrlUSBPowerDelivery value);

        [DllImport(DllName)]
        public static extern bool EmCtrlSupportedDPVersion(string serial, string product);

        [DllImport(DllName)]
        public static extern EmError EmCtrlGetDPVersion(string serial, string product, ref EmCtrlDPVersion value);

        #endregion

        #region Input port and split display

        [DllImport(DllName)]
        public static extern bool EmCtrlSupportedInputPort(string serial, string product);

        [DllImport(DllName)]
        public static extern EmError EmCtrlGetInputPort(string serial, string product, ref EmCtrlInputPort value);

        [DllImport(DllName)]
        public static extern EmError EmCtrlSetInputPort(string serial, string product, EmCtrlInputPort value);

        /// <summary>
        /// size is the buffer size in characters on the way in.
        /// </summary>
        [DllImport(DllName)]
        public static extern EmError EmCtrlGetPortName(string serial, string product, EmCtrlInputPort port, StringBuilder name, ref uint size);

        [DllImport(DllName)]
        public static extern bool EmCtrlSupportedSplitDisplayMode(string serial, string product);

        [DllImport(DllName)]
        public static extern EmError EmCtrlGetSplitDisplayMode(string serial, string product, ref EmCtrlSplitDisplayMode value);

        [DllImport(DllName)]
        public static extern EmError EmCtrlSetSplitDisplayMode(string serial, string product, EmCtrlSplitDisplayMode value);

        [DllImport(DllName)]
        public static extern bool EmCtrlSupportedSplitDisplaySettings(string serial, string product);

        [DllImport(DllName)]
        public static extern bool EmCtrlSupportedSplitDisplaySettingsUSBWindow(string serial, string product);

        [DllImport(DllName)]
        public static extern EmError EmCtrlGetSupportedSplitDisplayLayout(string serial, string product, EmCtrlSplitDisplayMode mode, ref uint layouts);

        /// <summary>
        /// ports points to count 32-bit EmCtrlInputPort values, one per window.
        /// </summary>
        [DllImport(DllName)]
        public static extern EmError EmCtrlSetSplitDisplaySettings(string serial, string product, EmCtrlSplitDisplayMode mode, EmCtrlSplitDisplaySettings settings, IntPtr ports, uint count);

        [DllImport(DllName)]
        public static extern bool EmCtrlSupportedEnableWholeWindowColorSetting(string serial, string product);

        [DllImport(DllName)]
        public static extern EmError EmCtrlGetEnableWholeWindowColorSetting(string serial, string product, ref bool value);

        [DllImport(DllName)]
        public static extern EmError EmCtrlSetEnableWholeWindowColorSetting(string serial, string product, bool value);

        [DllImport(DllName)]
        public static extern bool EmCtrlSupportedEVActiveWindow(string serial, string product);

        [DllImport(DllName)]
        public static extern EmError EmCtrlGetEVActiveWindow(string serial, string product, ref EmCtrlEVActiveWindow value);

        [DllImport(DllName)]
        public static extern EmError EmCtrlSetEVActiveWindow(string serial, string product, EmCtrlEVActiveWindow value);

        #endregion
    }
}
