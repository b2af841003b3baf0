using System.Collections.Generic;

namespace ScreenInStyle.Models
{
    /// <summary>
    /// Describes one colour mode of a monitor: its id, its display name, whether it is skipped when
    /// cycling, and which colour parameters it supports.
    /// </summary>
    public class ColorMode
    {
        /// <summary>
        /// The program's colour-mode ids (keys of the capability data's all_color_modes). They are
        /// the library's fine-contrast numbers, the ones MonitorController.getColorMode reads.
        /// </summary>
        public enum ModeId : uint
        {
            Movie = 2,
            FineContrastSrgb = 4,
            DicomSim = 8,
            Rec709 = 18,
            Dci = 21,
            Custom1 = 22,
            Custom2 = 23,
            PaperMode = 34,
            EcoView = 36,
            DisplayP3 = 52,
        }

        /// <summary>
        /// Colour modes with a fixed role, as MonitorController.getColorMode reads them: Circadian
        /// adjusts the monitor in User2.
        /// </summary>
        public enum ColorModeId : uint
        {
            Circadian = (uint)ModeId.Custom2,
        }

        /// <summary>
        /// MCCSのCOLOR PARAMETERS COMMANDSの値に対応する列挙型。
        /// </summary>
        public enum ColorParams
        {
            brightness, 
            contrast,
            colorTemperature,
            gamma,
            saturation,
            hue,
            gain,
            eXContrast,
            sharpness,
            blackLevel,
            /// <summary>
            /// EIZOモニタ独自の6色濃淡調整。
            /// </summary>
            sixColorsAdjustment,
            reset, 
        }
        uint _id;
        string _name;
        bool _skip; //このカラーモードにスキップが有効に設定されている場合はtrueを、そうでな場合はfalseを格納する。
        /// <summary>
        /// 色調パラメータの対応の有無の情報を格納するプロパティ。keyは色調パラメータ、valueはサポート(false/true)。
        /// </summary>
        Dictionary<ColorParams, bool> _colorParams; //このカラーモードの色調パラメータの有無の情報を格納する。

        /// <summary>
        /// The id is set only through the constructor or init, so it stays fixed for the object
        /// unless init is called again.
        /// </summary>
        public uint id { get { return _id; } }
        public string name { get { return _name; } set { _name = value; } }
        public bool skip { get { return _skip; } set { _skip = value; } }
        /// <summary>
        /// A parameter absent from the dictionary is not the same as one stored as false. Callers
        /// should check for the key.
        /// </summary>
        public Dictionary<ColorParams, bool> colorParams { get { return _colorParams; } }


        public ColorMode(uint id)
        {
            init(id);
        }

        /// <summary>
        /// 各種項目をデフォルト値で初期化する。
        /// </summary>
        /// <param name="id">カラーモードID</param>
        public void init(uint id)
        {
            _id = id;
            _name = string.Empty;
            _skip = false;
            // init swaps in a new dictionary, so references to the old colorParams held elsewhere
            // stop tracking this mode.
            _colorParams = new Dictionary<ColorParams, bool>();
        }
    }
}
