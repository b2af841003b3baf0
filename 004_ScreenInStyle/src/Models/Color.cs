/*
 * Holds per-monitor colour figures: measured R, G and B candela with a success flag, a maximum
 * candela, a maximum contrast with its own success flag, and two fixed limits. The constructor
 * calls init, and calling init again on an existing instance resets every field, including
 * clearing both flags.
 */
namespace ScreenInStyle.Models
{
    public class Color
    {
        uint _maxBrightness;
        double _rMeasuredCandela;
        double _gMeasuredCandela;
        double _bMeasuredCandela;
        bool _isSucceededGetMeasuredCandela;
        uint _maxGain;
        double _maxCandela;
        uint _maxContrast;
        bool _isSucceededGetMaxContrast;

        /// <summary>
        /// maxBrightness and maxGain have no setter, so they can only hold the 200 and 255 that
        /// init assigns.
        /// </summary>
        public uint maxBrightness { get { return _maxBrightness; } }
        public double rMeasuredCandela { get { return _rMeasuredCandela; } set { _rMeasuredCandela = value; } }
        public double gMeasuredCandela { get { return _gMeasuredCandela; } set { _gMeasuredCandela = value; } }
        public double bMeasuredCandela { get { return _bMeasuredCandela; } set { _bMeasuredCandela = value; } }
        public bool isSucceededGetMeasuredCandela { get { return _isSucceededGetMeasuredCandela; } set { _isSucceededGetMeasuredCandela = value; } }
        public uint maxGain { get { return _maxGain; } }
        public double maxCandela { get { return _maxCandela; } set { _maxCandela = value; } }
        public uint maxContrast { get { return _maxContrast; } set { _maxContrast = value; } }
        public bool isSucceededGetMaxContrast { get { return _isSucceededGetMaxContrast; } set { _isSucceededGetMaxContrast = value; } }

        public Color()
        {
            init();
        }

        /// <summary>
        /// 各種項目をデフォルト値で初期化する。
        /// </summary>
        public void init()
        {
            _maxBrightness = 200;
            _rMeasuredCandela = 0;
            _gMeasuredCandela = 0;
            _bMeasuredCandela = 0;
            // Both success flags start false next to zero readings, so a zero candela or contrast
            // is only a real reading once its flag is true.
            _isSucceededGetMeasuredCandela = false;
            _maxGain = 255;
            _maxCandela = 0;
            _maxContrast = 0;
            _isSucceededGetMaxContrast = false;
        }
    }
}
