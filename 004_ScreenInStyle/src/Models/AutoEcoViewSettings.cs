/*
 * Holds one monitor's Auto EcoView settings as a plain data holder: a curve type, plus brightness
 * and ambient-light values for the max, min, inflection, bright and dark points. Every property
 * reads and writes its backing field with no range or consistency check. A null value means the
 * item was never assigned, and nothing here ties a set of points to a particular type.
 */
namespace ScreenInStyle.Models
{
    public class AutoEcoViewSettings
    {
        public enum AutoEcoViewType
        {
            /// <summary>
            /// As the first member, TYPE_UNKNOWN has the value 0. OFF shares that value, so the two
            /// cannot be told apart.
            /// </summary>
            TYPE_UNKNOWN, 
            TYPE_3POINTS, 
            TYPE_VER2, 
            // No Auto EcoView settings were read from the monitor.
            OFF = TYPE_UNKNOWN,
        }
        
        /// <summary>
        /// AutoEcoView時の明るさの取得元になる明るさイベントの種類を列挙する。
        /// </summary>
        public enum AutoEcoViewAmbientLightLevel
        {
            /// <summary>
            /// 周囲の環境光は暗い
            /// </summary>
            EMC_AUTOEV_AMBIENTLIGHT_DARK,
            /// <summary>
            /// 周囲の環境光は標準
            /// </summary>
            EMC_AUTOEV_AMBIENTLIGHT_STANDARD,
            /// <summary>
            /// 周囲の環境光は明るい
            /// </summary>
            EMC_AUTOEV_AMBIENTLIGHT_BRIGHT,
        }

        /// <summary>
        /// This field is not nullable, so a new instance starts at 0, which is TYPE_UNKNOWN and
        /// also OFF.
        /// </summary>
        AutoEcoViewType _autoEcoViewType;
        /// <summary>
        /// The max and min points pair a uint brightness with an ambient-light level from the enum
        /// above.
        /// </summary>
        uint? _maxPointBrightness;
        AutoEcoViewAmbientLightLevel? _maxPointAmbientLightLevel;
        uint? _minPointBrightness;
        AutoEcoViewAmbientLightLevel? _minPointAmbientLightLevel;
        /// <summary>
        /// The inflection, bright and dark points instead keep their ambient light as a raw uint,
        /// not as an AutoEcoViewAmbientLightLevel.
        /// </summary>
        uint? _inflectionPointBrightness;
        uint? _inflectionPointAmbientLight;
        uint? _brightPointBrightness;
        uint? _brightPointAmbientLight;
        uint? _darkPointBrightness;
        uint? _darkPointAmbientLight;

        /// <summary>
        /// Unlike the other properties, this auto-property has no separate field. Being nullable,
        /// it stays null until assigned, independently of autoEcoViewType.
        /// </summary>
        public bool? isAutoEcoViewEnabled { get; set; }
        public AutoEcoViewType autoEcoViewType { get { return _autoEcoViewType; } set { _autoEcoViewType = value;} }
        public uint? maxPointBrightness { get { return _maxPointBrightness; } set { _maxPointBrightness = value; } }
        public AutoEcoViewAmbientLightLevel? maxPointAmbientLightLevel { get { return _maxPointAmbientLightLevel; } set { _maxPointAmbientLightLevel = value; } }
        public uint? minPointBrightness { get { return _minPointBrightness; } set { _minPointBrightness = value; } }
        public AutoEcoViewAmbientLightLevel? minPointAmbientLightLevel { get { return _minPointAmbientLightLevel; } set { _minPointAmbientLightLevel = value; } }
        public uint? inflectionPointBrightness { get { return _inflectionPointBrightness; } set { _inflectionPointBrightness = value; } }
        public uint? inflectionPointAmbientLight { get { return _inflectionPointAmbientLight; } set { _inflectionPointAmbientLight = value; } }
        public uint? brightPointBrightness { get { return _brightPointBrightness; } set { _brightPointBrightness = value; } }
        public uint? brightPointAmbientLight { get { return _brightPointAmbientLight; } set { _brightPointAmbientLight = value; } }
        public uint? darkPointBrightness { get { return _darkPointBrightness; } set { _darkPointBrightness = value; } }
        public uint? darkPointAmbientLight { get { return _darkPointAmbientLight; } set { _darkPointAmbientLight = value; } }
    }
}
