using System;
using System.Runtime.InteropServices;
using ScreenInStyleCommon.ZenlaLio;

namespace ZenlaLio
{
    /// <summary>
    /// Monitor control over the native emc64 library. Gain, FineContrast, FactoryPanelLuminance and
    /// AutoEcoViewAmbientLightLevel are the nested types of EmcTypes, so Emc.Gain and EmcTypes.Gain
    /// are one type. The numeric values of every enum here are the values the native library uses.
    /// </summary>
    public partial class Emc : EmcTypes
    {
        /// <summary>
        /// Answer of the Is*Supported calls. Supported and Available are one value.
        /// </summary>
        public enum FunctionSupport
        {
            NotSupported = 0,
            Supported = 1,
            Available = Supported,
        }

        public enum EmCtrlCommunicationPass
        {
            USB = 1,
        }

        public enum SaveParameter
        {
            None = 0,
            Image = 1,
            Monitor = 2,
            MonitorSetting = 3,
            VolumeSetting = 4,
            ColorAndSETUP = 5,
            SaveToUsersProfile = 6,
        }

        public enum ResetParameter
        {
            ColorAndSETUP = 0,
        }

        /// <summary>
        /// The second set of names are the same ports under the numbering of the USB input-switch
        /// command (DigitalSL = 100.., DigitalDL = 200.., VGA = 300.., DisplayPort = 400..).
        /// </summary>
        public enum InputPort
        {
            Unknown = 0,
            Dsub1 = 1,
            Dsub2 = 2,
            Dvi1 = 3,
            Dvi2 = 4,
            Dp1 = 5,
            Dp2 = 6,
            Hdmi1 = 7,
            Hdmi2 = 8,
            DigitalSL1 = Dsub1,
            DigitalSL2 = Dsub2,
            DigitalDL1 = Dvi1,
            DigitalDL2 = Dvi2,
            VGA1 = Dp1,
            VGA2 = Dp2,
            DisplayPort1 = Hdmi1,
            DisplayPort2 = Hdmi2,
        }

        public enum InputSignalMode
        {
            Unknown = 0,
            Active = 1,
        }

        /// <summary>
        /// Off is Single: no split.
        /// </summary>
        public enum SplitDisplayMode
        {
            Single = 0,
            Off = Single,
            PinP = 1,
            PbyP = 2,
            Mode_3PbyP = 3,
            Mode_4PbyP = 4,
        }

        /// <summary>
        /// Bit mask of the layouts a split mode offers; the bits are the layout ids of the layout
        /// data.
        /// </summary>
        [Flags]
        public enum SplitDisplayLayout : uint
        {
            None = 0,
        }

        public enum SplitDisplayPosition
        {
        }

        public enum SplitDisplaySize
        {
            SplitDisplaySize_Small = 0,
            SplitDisplaySize_Large = 1,
        }

        public record struct SplitDisplaySettings(SplitDisplayLayout Layout, SplitDisplaySize Size, SplitDisplayPosition Position, uint UsbWindow, uint SoundWindow);

        public enum EVActiveWindow
        {
            Screen1 = 0,
            Screen2 = 1,
            Screen3 = 2,
            Screen4 = 3,
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct FineContrastInformation
        {
            public bool Brightness { get; set; }
            public bool Contrast { get; set; }
            public bool ColorTemperature { get; set; }
            public bool Gamma { get; set; }
            public bool Saturation { get; set; }
            public bool Hue { get; set; }
            public bool Gain { get; set; }
            public bool EXContrast { get; set; }
            public bool Sharpness { get; set; }
            public bool BlackLevel { get; set; }
            public bool SixColorAdjustment { get; set; }
            public bool Reset { get; set; }
        }

        public enum FCFunction
        {
            AutoEcoViewAdjustable = 0,
            EcoViewOptimizerAdjustable = 5,
        }

        public enum RGBSelector
        {
            Red = 0,
            Green = 1,
            Blue = 2,
        }

        /// <summary>
        /// Gains that give ColorTemperature (in K; 0 is the entry without a temperature).
        /// </summary>
        public record GainDefinition(uint? ColorTemperature, uint Red, uint Green, uint Blue);

        [StructLayout(LayoutKind.Sequential)]
        public struct AutoEcoViewSettings
        {
            public ushort MaxPointBrightness { get; set; }
            public AutoEcoViewAmbientLightLevel MaxPointAmbientLightLevel { get; set; }
            public ushort MinPointBrightness { get; set; }
            public AutoEcoViewAmbientLightLevel MinPointAmbientLightLevel { get; set; }
            public ushort InflectionPointBrightness { get; set; }
            public ushort InflectionPointAmbientLight { get; set; }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct AutoEcoViewSettingsV2
        {
            public ushort BrightPointBrightness { get; set; }
            public ushort BrightPointAmbientLight { get; set; }
            public ushort DarkPointBrightness { get; set; }
            public ushort DarkPointAmbientLight { get; set; }
        }

        public enum USBPowerDelivery
        {
            Normal = 0,
            HighPower = 1,
        }

        public enum KeyLockState
        {
            Off = 0,
            On = 1,
        }

        public enum BrightnessCurveType
        {
            Linear = 0,
            GammaCurve = 1,
        }
    }
}
