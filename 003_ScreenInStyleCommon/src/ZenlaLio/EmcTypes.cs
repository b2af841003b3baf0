/*
 * Groups display-related value types as nested members of EmcTypes. These are an RGB gain triple,
 * a uint-backed ambient light level, a panel luminance record struct with an optional white
 * channel, and the FineContrast mode list.
 */
namespace ScreenInStyleCommon.ZenlaLio;

public class EmcTypes
{
    public record Gain(uint Red, uint Green, uint Blue);

    public enum AutoEcoViewAmbientLightLevel : uint
    {
        Dark = 0,
        Standard = 1,
        Bright = 2
    }

    /// <summary>
    /// Each property is declared explicitly and initialized from its parameter, so these replace
    /// the compiler-generated ones. All four remain settable after construction.
    /// </summary>
    public record struct FactoryPanelLuminance(
        double Red,
        double Green,
        double Blue,
        double? White)
    {
        public double Red { get; set; } = Red;
        public double Green { get; set; } = Green;
        public double Blue { get; set; } = Blue;
        public double? White { get; set; } = White;

        /// <summary>
        /// Needs Red, Green and Blue all strictly positive, and White is never checked. So (1, 2,
        /// 3, null) is valid, while (1, 0, 3, 5) is not. NaN in any colour fails because every
        /// comparison with NaN is false.
        /// </summary>
        public bool IsValid() => (Red > 0) && (Green > 0) && (Blue > 0);
    }

    public enum FineContrast
    {
        Text = 0,
        Picture = 1,
        Movie = 2,
        Custom = 3,
        sRGB = 4,
        Ext = 5,
        Viewer = 6,
        Cal = 7,
        DicomCB = 8,
        DicomBB = 9,
        Emu = 10,
        Cal1 = 11,
        Cal2 = 12,
        Cal3 = 13,
        CAD = 14,
        CIE = 15,
        FL = 16,
        Game = 17,
        Rec709 = 18,
        Ebu = 19,
        SMPTEC = 20,
        DCI = 21,
        User1 = 22,
        User2 = 23,
        User3 = 24,
        Reserved1 = 25,
        Reserved2 = 26,
        Reserved3 = 27,
        CgCal1 = 28,
        CgCal2 = 29,
        CgCal3 = 30,
        EyeCare = 31,
        AdobeRGB = 32,
        CINEMA = 33,
        Paper = 34,
        HybridGamma = 35,
        Eco = 36,
        Alt = 37,
        Day = 38,
        Night = 39,
        FPS1 = 40,
        FPS2 = 41,
        RTS = 42,
        Web = 43,
        GameDarkScene = 44,
        GameLightScene = 45,
        WebsRGB = 46,
        User = 47,
        Rec2020 = 48,
        PqDci = 49,
        PqRec2100 = 50,
        HlgRec2100 = 51,
        DisplayP3 = 52,
        /// <summary>
        /// Undefined is -1, outside the contiguous 0 to 52 range.
        /// </summary>
        Undefined = -1,
        // Names the monitor-control callers use for the same modes.
        Off = Undefined,
        UnknownContrastMode = Undefined,
        FreeSetting = Custom,
        Srgb = sRGB,
        SrgbVideo = sRGB,
        Hdtv = Rec709,
        DICOM = DicomCB
    }
}
