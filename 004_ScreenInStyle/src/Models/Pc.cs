/*
 * Describes the local computer: identity, network, user, power and lock settings, plus three live
 * status values. Every property is plain get/set with no validation, and the constructor fills in
 * the defaults through init. The console, login and signal statuses are volatile fields, so a
 * write on one thread is seen by reads on other threads without a lock. A read-then-write sequence
 * on them is still not atomic.
 */
using log4net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace ScreenInStyle.Models
{
    public class Pc
    {
        public enum ConsoleStatus
        {
            Disconnected = 0,
            Connected = 1,
        }

        /// <summary>
        /// Unknown is 3, not 0. The default value of an unset LoginStatus is therefore Login, which
        /// is also what init picks.
        /// </summary>
        public enum LoginStatus
        {
            Login = 0,
            Locked = 1,
            RemoteLogin = 2,
            Unknown = 3,
        }

        public enum SignalStatus
        {
            /// <summary>
            /// Both Pc.init and Report.init start with NotNotified, which is distinct from Off, so
            /// it marks a status that has not been set since then.
            /// </summary>
            NotNotified = 0,
            Off = 1,
            On = 2,
        }

        private string _name;
        private string _os;
        private string _architecture;
        private bool _partOfDomain;
        private string _domain;
        private string _manufacturer;
        private string _model;
        private string _serial;
        private string _ipAddress;
        private string _ipv6Address;
        private string _macAddress;
        private string _user;
        private string _department;
        private int _timeZone;
        private string _language;
        /// <summary>
        /// These four settings start false, and nothing in this class ties screenSaverPassword to
        /// screenSaver or sleepPassword to hibernationSleep.
        /// </summary>
        private bool _hibernationSleep;
        private bool _screenSaver;
        private bool _screenSaverPassword;
        private bool _sleepPassword;
        private uint _powerOffSeconds;
        private uint _lockPcSeconds;
        private uint _sleepPcSeconds;
        /// <summary>
        /// volatile is allowed on these fields because the three enums have the default int
        /// underlying type.
        /// </summary>
        private volatile ConsoleStatus _console;
        private volatile LoginStatus _login;
        private volatile SignalStatus _signal;

        public string name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string os
        {
            get { return _os; }
            set { _os = value; }
        }

        public string architecture
        {
            get { return _architecture; }
            set { _architecture = value; }
        }

        public bool partOfDomain
        {
            get { return _partOfDomain; }
            set { _partOfDomain = value; }
        }

        public string domain
        {
            get { return _domain; }
            set { _domain = value; }
        }

        public string manufacturer
        {
            get { return _manufacturer; }
            set { _manufacturer = value; }
        }

        public string model
        {
            get { return _model; }
            set { _model = value; }
        }

        public string serial
        {
            get { return _serial; }
            set { _serial = value; }
        }
        
        public string ipAddress
        {
            get { return _ipAddress; }
            set { _ipAddress = value; }
        }

        public string ipv6Address
        {
            get { return _ipv6Address; }
            set { _ipv6Address = value; }
        }

        public string macAddress
        {
            get { return _macAddress; }
            set { _macAddress = value; }
        }

        public string user
        {
            get { return _user; }
            set { _user = value; }
        }

        public string department
        {
            get { return _department; }
            set { _department = value; }
        }

        public int timeZone
        {
            get { return _timeZone; }
            set { _timeZone = value; }
        }

        public string language
        {
            get { return _language; }
            set { _language = value; }
        }

        public bool hibernationSleep
        {
            get { return _hibernationSleep; }
            set { _hibernationSleep = value; }
        }

        public bool screenSaver
        {
            get { return _screenSaver; }
            set { _screenSaver = value; }
        }

        public bool screenSaverPassword
        {
            get { return _screenSaverPassword; }
            set { _screenSaverPassword = value; }
        }

        public bool sleepPassword
        {
            get { return _sleepPassword; }
            set { _sleepPassword = value; }
        }

        public uint powerOffSeconds
        {
            get { return _powerOffSeconds; }
            set { _powerOffSeconds = value; }
        }

        public uint lockPcSeconds
        {
            get { return _lockPcSeconds; }
            set { _lockPcSeconds = value; }
        }

        public uint sleepPcSeconds
        {
            get { return _sleepPcSeconds; }
            set { _sleepPcSeconds = value; }
        }

        public ConsoleStatus console
        {
            get { return _console; }
            set { _console = value; }
        }

        public LoginStatus login
        {
            get { return _login; }
            set { _login = value; }
        }

        public SignalStatus signal
        {
            get { return _signal; }
            set { _signal = value; }
        }

        public Pc()
        {
            // init(name) runs before any field is written, so it passes the property's current
            // value, which is null. _name therefore stays null, while the other strings start
            // empty.
            init(name);
        }

        /// <summary>
        /// Also resets the statuses to console Connected, login Login and signal NotNotified, so
        /// calling init again on a live instance discards its current statuses.
        /// </summary>
        public void init(string name)
        {
            _name = name;
            _os = string.Empty;
            _architecture = string.Empty;
            _partOfDomain = false;
            _domain = string.Empty;
            _manufacturer = string.Empty;
            _model = string.Empty;
            _serial = string.Empty;
            _ipAddress = string.Empty;
            _ipv6Address = string.Empty;
            _macAddress = string.Empty;
            _user = string.Empty;
            _department = string.Empty;
            _timeZone = 0;
            _language = string.Empty;
            _hibernationSleep = false;
            _screenSaver = false;
            _screenSaverPassword = false;
            _sleepPassword = false;
            _powerOffSeconds = 0;
            _lockPcSeconds = 0;
            _sleepPcSeconds = 0;
            _console = ConsoleStatus.Connected;
            _login = LoginStatus.Login;
            _signal = SignalStatus.NotNotified;
        }
    }
}
