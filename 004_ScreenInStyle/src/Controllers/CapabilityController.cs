/*
 * Loads display and monitor capability settings from a SQLite database kept under the common
 * application data folder. It combines them with monitor capabilities collected at run time and
 * stored in a JSON file beside it. deserialize first clears the loaded state. It then reads the
 * app_capability key/value table twice: once only to apply the culture to the current thread, then
 * again to parse every known key. Next it turns monitor_capability rows into preset capabilities
 * and finally reloads the collected list from JSON. register_collected_capability appends a new
 * product and rewrites the whole JSON file, and monitorCapabilities exposes presets followed by
 * collected entries.
 */
using ScreenInStyle.Models;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using AppStrings = ScreenInStyleCommon.Resources.Strings.AppStrings;

namespace ScreenInStyle.Controllers
{
    /// <summary>
    /// Callers construct it, which runs init, and then call deserialize to fill it. The getters
    /// hand out the stored collections themselves, apart from monitorCapabilities, which builds a
    /// new list.
    /// </summary>
    public class CapabilityController
    {
        /// <summary>
        /// Built from monitor_capability rows and refilled on every deserialize.
        /// </summary>
        private List<MonitorCapability> _presetMonitorCapabilities;
        /// <summary>
        /// Capabilities registered at run time and persisted to the JSON file, at most one per
        /// product.
        /// </summary>
        private List<MonitorCapability> _collectedMonitorCapabilities;
        private Dictionary<uint, string> _allColorModes;
        /// <summary>
        /// Keyed by minute count, with the display label as value: 0 maps to AppStrings.minute0 and
        /// other counts to their number as text.
        /// </summary>
        private Dictionary<uint, string> _powerOffMinutesCandidates;
        private Dictionary<uint, string> _lockPcMinutesCandidates;
        private Dictionary<uint, string> _sleepPcMinutesCandidates;
        /// <summary>
        /// Holds the deserialized list itself rather than a copy of its elements.
        /// </summary>
        private List<string> _maxTimeCandidates;
        /// <summary>
        /// Keyed by temperature with the same number as its label, e.g. [5000, 6500] gives
        /// {5000:"5000", 6500:"6500"}.
        /// </summary>
        private Dictionary<uint, string> _maxColorTemperatureCandidates;
        private List<string> _minTimeCandidates;
        private Dictionary<uint, string> _minColorTemperatureCandidates;
        /// <summary>
        /// Culture name read from the database and also applied to the current thread during
        /// deserialize; stays empty when no culture row exists.
        /// </summary>
        private string _culture;
        private string _sisInformationUrl;
        private List<Models.Hotkey> _hotkeyCandidates;
        private List<Models.Common.ILayout> _slicerLayoutPresets;
        private List<Models.PbyPPinP.PbyPPinPLayout> _pbyppinpLayoutPresets;

        /// <summary>
        /// SQLite database holding the app_capability and monitor_capability tables; the file name
        /// has no extension, and this class only runs SELECT queries on it.
        /// </summary>
        private static string _path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/EVSATOR/Screen InStyle/capabilities";
        public static string path {
            get { return _path; }
        }

        /// <summary>
        /// JSON array of MonitorCapability, written by register_collected_capability and read back
        /// by read_collected_capability_from_file.
        /// </summary>
        private static string CollectedCapabilitiesJsonPath =
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/EVSATOR/Screen InStyle/collected_capabilities.json";

        /// <summary>
        /// Used only when writing the JSON file; reading goes through File.ReadAllText without an
        /// explicit encoding.
        /// </summary>
        private static Encoding Encoding = Encoding.UTF8;

        public List<MonitorCapability> monitorCapabilities
        {
            // Builds a new list on each call with presets first and collected entries after, so
            // adding to the result changes neither field. A product present in both sources
            // appears twice.
            get { return _presetMonitorCapabilities.Concat(_collectedMonitorCapabilities).ToList(); }
        }
        public Dictionary<uint, string> allColorModes
        {
            get { return _allColorModes; }
        }
        public Dictionary<uint, string> powerOffMinutesCandidates
        {
            get { return _powerOffMinutesCandidates; }
        }
        public Dictionary<uint, string> lockPcMinutesCandidates
        {
            get { return _lockPcMinutesCandidates; }
        }
        public Dictionary<uint, string> sleepPcMinutesCandidates
        {
            get { return _sleepPcMinutesCandidates; }
        }
        public List<string> maxTimeCandidates
        {
            get { return _maxTimeCandidates; }
        }
        public Dictionary<uint, string> maxColorTemperatureCandidates
        {
            get { return _maxColorTemperatureCandidates; }
        }
        public List<string> minTimeCandidates
        {
            get { return _minTimeCandidates; }
        }
        public Dictionary<uint, string> minColorTemperatureCandidates
        {
            get { return _minColorTemperatureCandidates; }
        }
        public string culture
        {
            get { return _culture; }
        }
        public string sisInformationUrl
        {
            get { return _sisInformationUrl; }
        }
        public List<Models.Hotkey> hotkeyCandidates
        {
            get { return _hotkeyCandidates; }
            // The only candidate collection with a setter; deserialize replaces it whenever a
            // hotkey_candidates row exists.
            set { _hotkeyCandidates = value; }
        }
        public List<Models.Common.ILayout> slicerLayoutPresets
        {
            get { return _slicerLayoutPresets; }
        }
        public List<Models.PbyPPinP.PbyPPinPLayout> pbyppinpLayoutPresets
        {
            get { return _pbyppinpLayoutPresets; }
        }

        public CapabilityController()
        {
            init();
        }

        /// <summary>
        /// Replaces the collections with fresh empty ones and empties both strings. The hotkey and
        /// layout lists are not touched, so they stay null until deserialize finds their rows.
        /// </summary>
        public void init()
        {
            _presetMonitorCapabilities = new List<MonitorCapability>();
            _collectedMonitorCapabilities = new List<MonitorCapability>();
            _allColorModes = new Dictionary<uint, string>();
            _powerOffMinutesCandidates = new Dictionary<uint, string>();
            _lockPcMinutesCandidates = new Dictionary<uint, string>();
            _sleepPcMinutesCandidates = new Dictionary<uint, string>();
            _maxTimeCandidates = new List<string>();
            _maxColorTemperatureCandidates = new Dictionary<uint, string>();
            _minTimeCandidates = new List<string>();
            _minColorTemperatureCandidates = new Dictionary<uint, string>();
            _culture = string.Empty;
            _sisInformationUrl = string.Empty;
        }

        /// <summary>
        /// Refills everything from the database and then reloads collected capabilities. A missing
        /// database file skips only the database part.
        /// </summary>
        public void deserialize()
        {
            _presetMonitorCapabilities.Clear();
            _collectedMonitorCapabilities.Clear();

            _allColorModes.Clear();
            // The minute dictionaries are filled by indexer writes below, so clearing them first
            // stops a repeated call from mixing old keys with new ones.
            _powerOffMinutesCandidates.Clear();
            _lockPcMinutesCandidates.Clear();
            _sleepPcMinutesCandidates.Clear();

            if (System.IO.File.Exists(path))
            {
                using (SQLiteConnection con = new SQLiteConnection("Data Source=" + path))
                {
                    con.Open();
                    using (SQLiteCommand command = con.CreateCommand())
                    {
                        // An exception from any query, JSON parse or culture lookup ends all
                        // database reading at that point. Entries loaded before the failure are
                        // kept, and collected capabilities are still read afterwards.
                        try
                        {
                            // The first pass looks only at the culture row, so the thread culture
                            // is set before the second pass builds labels from AppStrings,
                            // whatever order the rows come back in.
                            command.CommandText = "SELECT * from app_capability";
                            using (SQLiteDataReader r = command.ExecuteReader())
                            {
                                while (r.Read())
                                {
                                    string key = r["key"].ToString();
                                    string value = r["value"].ToString();
                                    if (key == "culture")
                                    {
                                        _culture = value;
                                        // An empty value leaves the thread culture unchanged; a
                                        // name CreateSpecificCulture cannot resolve throws, and
                                        // the catch below logs it.
                                        if (_culture != null && _culture != string.Empty)
                                        {
                                            // CreateSpecificCulture turns a neutral name such as
                                            // "en" into a specific culture such as en-US, which
                                            // both formatting and resource lookup then use.
                                            Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(_culture);
                                            Thread.CurrentThread.CurrentUICulture = CultureInfo.CreateSpecificCulture(_culture);
                                        }
                                    }
                                }
                            }

                            // The second pass over the same rows dispatches each key to its field;
                            // keys not listed in the switch are ignored.
                            command.CommandText = "SELECT * from app_capability";
                            using (SQLiteDataReader r = command.ExecuteReader())
                            {
                                while (r.Read())
                                {
                                    string key = r["key"].ToString();
                                    string value = r["value"].ToString();
                                    switch (key)
                                    {
                                        // Repeats the first-pass assignment with the same value,
                                        // so the thread culture ends up the same.
                                        case "culture":
                                            _culture = value;
                                            if (_culture != null && _culture != string.Empty)
                                            {
                                                Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(_culture);
                                                Thread.CurrentThread.CurrentUICulture = CultureInfo.CreateSpecificCulture(_culture);
                                            }
                                            break;
                                        case "sis_information_url":
                                            _sisInformationUrl = value;
                                            break;
                                        case "all_color_modes":
                                            // Replaces the dictionary object instead of filling
                                            // it. A JSON null leaves the field null, and an empty
                                            // object is logged but still kept.
                                            _allColorModes = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<uint, string>>(value);
                                            if (_allColorModes != null && _allColorModes.Count == 0)
                                            {
                                                App.appController.logController.logger.Error("0");
                                            }
                                            break;
                                        case "power_off_minutes_candidates":
                                            // A JSON array of minute counts, e.g. [0, 5, 10],
                                            // gives {0: minute0 label, 5:"5", 10:"10"}, and a
                                            // repeated number overwrites its own key. A null or
                                            // empty array is only logged and leaves the dictionary
                                            // empty.
                                            List<uint> powerOffMinutesCandidates = Newtonsoft.Json.JsonConvert.DeserializeObject<List<uint>>(value);
                                            if (powerOffMinutesCandidates != null && powerOffMinutesCandidates.Count > 0)
                                            {
                                                foreach (uint i in powerOffMinutesCandidates)
                                                {
                                                    if (0 == i) { _powerOffMinutesCandidates[i] = AppStrings.minute0; }
                                                    else { _powerOffMinutesCandidates[i] = i.ToString(); }
                                                }
                                            }
                                            else
                                            {
                                                App.appController.logController.logger.Error("1");
                                            }
                                            break;
                                        case "lock_pc_minutes_candidates":
                                            // Same mapping as the power-off list, with zero
                                            // getting the localized label.
                                            List<uint> lockPcMinutesCandidates = Newtonsoft.Json.JsonConvert.DeserializeObject<List<uint>>(value);
                                            if (lockPcMinutesCandidates != null && lockPcMinutesCandidates.Count > 0)
                                            {
                                                foreach (uint i in lockPcMinutesCandidates)
                                                {
                                                    if (0 == i) { _lockPcMinutesCandidates[i] = AppStrings.minute0; }
                                                    else { _lockPcMinutesCandidates[i] = i.ToString(); }
                                                }
                                            }
                                            else
                                            {
                                                App.appController.logController.logger.Error("2");
                                            }
                                            break;
                                        case "sleep_pc_minutes_candidates":
                                            // Same mapping as the power-off list, with zero
                                            // getting the localized label.
                                            List<uint> sleepPcMinutesCandidates = Newtonsoft.Json.JsonConvert.DeserializeObject<List<uint>>(value);
                                            if (sleepPcMinutesCandidates != null && sleepPcMinutesCandidates.Count > 0)
                                            {
                                                foreach (uint i in sleepPcMinutesCandidates)
                                                {
                                                    if (0 == i) { _sleepPcMinutesCandidates[i] = AppStrings.minute0; }
                                                    else { _sleepPcMinutesCandidates[i] = i.ToString(); }
                                                }
                                            }
                                            else
                                            {
                                                App.appController.logController.logger.Error("3");
                                            }
                                            break;
                                        case "max_time_candidates":
                                            // The parsed list replaces the field only when it has
                                            // at least one element; otherwise the earlier list
                                            // stays in place.
                                            List<string> maxTimeCandidates = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(value);
                                            if (maxTimeCandidates != null && maxTimeCandidates.Count > 0)
                                            {
                                                _maxTimeCandidates = maxTimeCandidates;
                                            }
                                            else
                                            {
                                                App.appController.logController.logger.Error("4");
                                            }
                                            break;
                                        case "max_color_temperature_candidates":
                                            // Unlike the minute lists, zero gets no special label
                                            // here; duplicates collapse onto one key.
                                            List<uint> maxColorTemperatureCandidates = Newtonsoft.Json.JsonConvert.DeserializeObject<List<uint>>(value);
                                            if (maxColorTemperatureCandidates != null && maxColorTemperatureCandidates.Count > 0)
                                            {
                                                foreach (uint i in maxColorTemperatureCandidates)
                                                {
                                                    _maxColorTemperatureCandidates[i] = i.ToString();
                                                }
                                            }
                                            else
                                            {
                                                App.appController.logController.logger.Error("5");
                                            }
                                            break;
                                        case "min_time_candidates":
                                            // Same rule as max_time_candidates: a null or empty
                                            // list is logged and the earlier list is kept.
                                            List<string> minTimeCandidates = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(value);
                                            if (minTimeCandidates != null && minTimeCandidates.Count > 0)
                                            {
                                                _minTimeCandidates = minTimeCandidates;
                                            }
                                            else
                                            {
                                                App.appController.logController.logger.Error("6");
                                            }
                                            break;
                                        case "min_color_temperature_candidates":
                                            List<uint> minColorTemperatureCandidates = Newtonsoft.Json.JsonConvert.DeserializeObject<List<uint>>(value);
                                            if (minColorTemperatureCandidates != null && minColorTemperatureCandidates.Count > 0)
                                            {
                                                foreach (uint i in minColorTemperatureCandidates)
                                                {
                                                    _minColorTemperatureCandidates[i] = i.ToString();
                                                }
                                            }
                                            else
                                            {
                                                App.appController.logController.logger.Error("7");
                                            }
                                            break;
                                        case "hotkey_candidates":
                                            // Assigned without an emptiness check, so a JSON null
                                            // sets the property to null.
                                            _hotkeyCandidates = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Models.Hotkey>>(value);
                                            break;
                                        case "layout_candidates":
                                            // Assigned directly like hotkey_candidates, with no
                                            // check on the result.
                                            _slicerLayoutPresets = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Models.Common.ILayout>>(value);
                                            break;
                                        case "pbyppinp_layout_candidates":
                                            _pbyppinpLayoutPresets = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Models.PbyPPinP.PbyPPinPLayout>>(value);
                                            break;
                                    }
                                }
                            }

                            // Each row yields at most one preset capability. Rows whose
                            // measure_type is neither recognised value are dropped, and so are
                            // gamma-curve rows without curve data.
                            command.CommandText = "SELECT * from monitor_capability";
                            using (SQLiteDataReader r = command.ExecuteReader())
                            {
                                while (r.Read())
                                {
                                    string product = r["product"].ToString();
                                    Dictionary<string, double> maxLuminanceDuty = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, double>>(r["max_luminance_duty"].ToString());
                                    // An empty or missing duty map is only logged; the row is
                                    // still used.
                                    if (maxLuminanceDuty == null || maxLuminanceDuty.Count <= 0)
                                    {
                                        App.appController.logController.logger.Error("8");
                                    }

                                    // Any other text, including an empty column, stays Unknown,
                                    // and the switch further down then adds nothing for the row.
                                    MonitorCapability.MeasureType measureType = MonitorCapability.MeasureType.Unknown;
                                    string measureTypeString = r["measure_type"].ToString();
                                    switch (measureTypeString)
                                    {
                                        case "linear":
                                            measureType = MonitorCapability.MeasureType.Linear;
                                            break;
                                        case "gamma_curve":
                                            measureType = MonitorCapability.MeasureType.GammaCurve;
                                            break;
                                    }

                                    Dictionary<uint, string> inputPorts = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<uint, string>>(r["input_port"].ToString());
                                    string inputPortScreenResult = r["input_port_screen"].ToString();
                                    Dictionary<uint, string> screenPositions = new Dictionary<uint, string>();
                                    // A blank column gives an empty map. Otherwise the column is a
                                    // JSON array of zero-based screen indexes: [0,1] maps 0 to
                                    // screenPosition formatted with 1 and 1 to it formatted with
                                    // 2.
                                    if (!string.IsNullOrWhiteSpace(inputPortScreenResult)) 
                                    {
                                        List<uint> inputPortScreens = Newtonsoft.Json.JsonConvert.DeserializeObject<List<uint>>(inputPortScreenResult);
                                        foreach (uint inputPortScreen in inputPortScreens)
                                        {
                                            screenPositions[inputPortScreen] = string.Format(AppStrings.screenPosition, inputPortScreen + 1);
                                        }
                                    }

                                    switch (measureType)
                                    {
                                        case MonitorCapability.MeasureType.Linear:
                                            // Linear rows carry no gamma table, so null is passed
                                            // for it.
                                            _presetMonitorCapabilities.Add(new MonitorCapability(product, maxLuminanceDuty, measureType, null, inputPorts, screenPositions));
                                            break;
                                        case MonitorCapability.MeasureType.GammaCurve:
                                            // Per-key tables read from f_gamma_x; the row is added
                                            // only if the outer map has at least one entry.
                                            Dictionary<string, Dictionary<uint, double>> fGammaX = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, 
                                                Dictionary<uint, double>>>(r["f_gamma_x"].ToString());
                                            if (fGammaX != null && fGammaX.Count > 0)
                                            {
                                                _presetMonitorCapabilities.Add(new MonitorCapability(product, maxLuminanceDuty, measureType, fGammaX, inputPorts, screenPositions));
                                            }
                                            else
                                            {
                                                App.appController.logController.logger.Error("9");
                                            }
                                            break;
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Logs the failure and swallows it, so deserialize goes on to the
                            // collected file.
                            App.appController.logController.logger.Error("9", ex);
                        }
                    }
                }
            }

            // Runs outside the database block, so collected capabilities load even without a
            // database file or after a failed read.
            read_collected_capability_from_file();
        }

        /// <summary>
        /// Adds a capability unless one with the same product is already collected, then rewrites
        /// the whole JSON file with every collected entry. Presets are not checked, so a product
        /// may end up in both lists.
        /// </summary>
        public void register_collected_capability(MonitorCapability collected_capability)
        {
            if (_collectedMonitorCapabilities.Any(mon => mon.product == collected_capability.product))
            {
                return;
            }

            try
            {
                // Added before writing, so a failed write leaves the entry in memory but not on
                // disk until the next reload. A second call for the same product then returns
                // early.
                this._collectedMonitorCapabilities.Add(collected_capability);

                var jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(this._collectedMonitorCapabilities, Newtonsoft.Json.Formatting.Indented);
                File.WriteAllText(CollectedCapabilitiesJsonPath, jsonString, Encoding);
            }
            catch (Exception ex)
            {
                App.appController.logController.logger.Error("0", ex);
            }
        }

        /// <summary>
        /// Replaces the collected list with the file's contents; a missing file leaves it empty.
        /// </summary>
        private void read_collected_capability_from_file()
        {
            this._collectedMonitorCapabilities.Clear();

            if (File.Exists(CollectedCapabilitiesJsonPath))
            {
                try
                {
                    var jsonString = File.ReadAllText(CollectedCapabilitiesJsonPath);

                    var values = Newtonsoft.Json.JsonConvert.DeserializeObject<List<MonitorCapability>>(jsonString);
                    // An empty file deserializes to null, so values.Count throws and the catch
                    // logs it. Nothing is added in that case, because AddRange comes after the
                    // loop.
                    for (int i = 0; i < values.Count; i++)
                    {
                        var value = values[i];
                        if (value.inputPortScreens != null)
                        {
                            // ToList copies the keys first, so the loop is not enumerating the
                            // dictionary it writes to. Labels are rebuilt from each index in the
                            // current culture, so saved text is replaced: key 2 gets
                            // screenPosition formatted with 3.
                            foreach (var key in value.inputPortScreens.Keys.ToList())
                            {
                                value.inputPortScreens[key] = string.Format(AppStrings.screenPosition, key + 1);
                            }
                        }
                    }
                    this._collectedMonitorCapabilities.AddRange(values);
                }
                catch (Exception ex)
                {
                    App.appController.logController.logger.Error("0", ex);
                }
            }
        }
    }
}
