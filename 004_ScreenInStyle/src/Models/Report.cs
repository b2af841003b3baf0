/*
 * Holds one monitor's report state: the product and serial it belongs to, the last colour mode and
 * signal status, button and timing values, and an optional server command. Both constructors go
 * through an init overload that resets every field, so calling init returns an existing instance
 * to its starting state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace ScreenInStyle.Models
{
    public class Report
    {
        private string _product;
        private string _serial;
        private uint _colorMode;
        private Pc.SignalStatus _signalStatus;
        private string _buttonPressedMonitorKey;
        /// <summary>
        /// The three long time fields start at 0, and this class fixes no unit or clock for them.
        /// </summary>
        private long _previousPressedDateTime;    
        private long _previousColorDateTime;
        private uint _timeId;
        private long _waitStartDateTime;
        /// <summary>
        /// _command stays null until something assigns it, so readers must check it.
        /// </summary>
        private Models.Server.Command _command;

        public string product
        {
            get { return _product; }
            set { _product = value; }
        }

        public string serial
        {
            get { return _serial; }
            set { _serial = value; }
        }

        public uint colorMode
        {
            get { return _colorMode; }
            set { _colorMode = value; }
        }

        public Pc.SignalStatus signalStatus
        {
            get { return _signalStatus; }
            set { _signalStatus = value; }
        }

        public string buttonPressedMonitorKey
        {
            get { return _buttonPressedMonitorKey; }
            set { _buttonPressedMonitorKey = value; }
        }

        public long previousPressedDateTime
        {
            get { return _previousPressedDateTime; }
            set { _previousPressedDateTime = value; }
        }

        public long previousColorDateTime
        {
            get { return _previousColorDateTime; }
            set { _previousColorDateTime = value; }
        }

        public uint timeId
        {
            get { return _timeId; }
            set { _timeId = value; }
        }

        public long waitStartDateTime
        {
            get { return _waitStartDateTime; }
            set { _waitStartDateTime = value; }
        }

        public Models.Server.Command command
        { 
            get { return _command; }
            set { _command = value; }
        }

        public Report()
        {
            init();
        }

        /// <summary>
        /// Takes serial first and product second, the same order that Monitor and Monitor.getKey
        /// use.
        /// </summary>
        public Report(string serial, string product)
        {
            init(serial, product);
        }

        public void init()
        {
            _product = string.Empty;
            _serial = string.Empty;
            _colorMode = 0;
            // NotNotified keeps a new report distinct from one whose signal was reported as Off.
            _signalStatus = Pc.SignalStatus.NotNotified;
            _buttonPressedMonitorKey = string.Empty;
            _previousPressedDateTime = 0;
            _previousColorDateTime = 0;
            _timeId = 0;
            _waitStartDateTime = 0;
            _command = null;
        }

        /// <summary>
        /// Matches init() except that it takes product and serial instead of empty strings.
        /// </summary>
        public void init(string serial, string product)
        {
            _product = product;
            _serial = serial;
            _colorMode = 0;
            _signalStatus = Pc.SignalStatus.NotNotified;
            _buttonPressedMonitorKey = string.Empty;
            _previousPressedDateTime = 0;
            _previousColorDateTime = 0;
            _timeId = 0;
            _waitStartDateTime = 0;
            _command = null;
        }
    }
}
