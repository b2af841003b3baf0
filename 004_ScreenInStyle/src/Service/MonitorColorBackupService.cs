/*
 * Saves each supported monitor's color mode and color temperature, plus its RGB gain when the
 * temperature reads 0, so that they can be written back later. Backup and Restore both hold the
 * controller's lockObject while they touch monitors. Restore then clears all saved values, so each
 * Backup serves one Restore. State lives in three dictionaries keyed by the key built from serial
 * and product.
 */
using System;
using System.Collections.Generic;
using ScreenInStyle.Controllers;
using ScreenInStyle.ViewModels.Shim;
using static ScreenInStyle.ViewModels.Shim.Emc;

namespace ScreenInStyle.Service
{
    public class MonitorColorBackupService
    {
        /// <summary>
        /// The color-mode map is replaced wholesale on each Backup, while temperatures and gains
        /// are updated entry by entry, so entries from an earlier backup stay until Clear.
        /// </summary>
        private Dictionary<string, uint> _colorModesBk = new Dictionary<string, uint>();
        private Dictionary<string, uint> _colorTemperaturesBk = new Dictionary<string, uint>();
        private Dictionary<string, Gain> _gainsBk = new Dictionary<string, Gain>();

        public void Backup(MonitorController monitorController, IMonitorService monitorService)
        {
            lock (monitorController.lockObject)
            {
                _colorModesBk = monitorController.getMonitorsColorMode();
                foreach (var m in monitorService.SupportedControllableMonitors)
                {
                    try
                    {
                        // Gain is read and saved only when the temperature reads 0, and Restore
                        // applies the same rule in reverse.
                        uint v = m.ColorTemperature;
                        string key = Models.Monitor.getKey(m.Serial, m.Product);
                        _colorTemperaturesBk[key] = v;
                        if (v == 0)
                        {
                            var gain = m.Gain;
                            _gainsBk[key] = gain;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A read failure on one monitor is logged and skipped so the others are
                        // still backed up; if the gain read throws, the temperature 0 already
                        // stored stays without a gain.
                        App.appController.logController.logger.Error("Failed to get parameter: " + m.Product + "(" + m.Serial + ")", ex);
                    }
                }
            }

            // Logging runs after the lock is released, since it only reads the saved dictionaries.
            foreach (var bk in _colorModesBk)
            {
                App.appController.logController.logger.Debug("colorModesBk: " + bk.Key + ", " + bk.Value.ToString());
            }

            foreach (var bk in _colorTemperaturesBk)
            {
                App.appController.logController.logger.Debug("colorTemperaturesBk: " + bk.Key + ", " + bk.Value.ToString());
            }

            foreach (var bk in _gainsBk)
            {
                App.appController.logController.logger.Debug("gainsBk: " + bk.Key + ", " + bk.Value.Red.ToString() + ", " + bk.Value.Green.ToString() + ", " + bk.Value.Blue.ToString());
            }
        }

        public void Restore(MonitorController monitorController)
        {
            lock (monitorController.lockObject)
            {
                // Color modes are restored first for all monitors, then the temperature or gain
                // for each monitor.
                monitorController.setMonitorsColorMode(_colorModesBk);
                foreach (var bk in _colorModesBk)
                {
                    App.appController.logController.logger.Debug("colorModesBk: " + bk.Key + ", " + bk.Value.ToString());
                }

                if (_colorTemperaturesBk.Count > 0)
                {
                    foreach (var m in monitorController.supportedMonitorList())
                    {
                        if (_colorTemperaturesBk.ContainsKey(m.key))
                        {
                            // A saved temperature above 0 is written back. A 0 falls back to the
                            // saved gain, if there is one.
                            if (_colorTemperaturesBk[m.key] > 0)
                            {
                                monitorController.setColorTemperature(m.serial, m.product, _colorTemperaturesBk[m.key]);
                                App.appController.logController.logger.Debug("colorTemperaturesBk: " + m.key + ", " + _colorTemperaturesBk[m.key].ToString());
                            }
                            else if (_gainsBk.ContainsKey(m.key))
                            {
                                Gain gain = _gainsBk[m.key];
                                // A gain with all three channels at 0 is logged but not sent, e.g.
                                // (0, 0, 0) skips setGain, while (0, 0, 5) sends it.
                                if (gain.Red > 0 || gain.Green > 0 || gain.Blue > 0)
                                {
                                    monitorController.setGain(m.serial, m.product, gain.Red, gain.Green, gain.Blue);
                                }
                                App.appController.logController.logger.Debug("gainsBk: " + m.key + ", " + gain.Red.ToString() + ", " + gain.Green.ToString() + ", " + gain.Blue.ToString());
                            }
                        }
                    }
                }
            }
            // Clear runs after the lock is released. A second Restore without a new Backup
            // therefore sends an empty color-mode map and no temperatures or gains.
            this.Clear();
        }

        public void Clear()
        {
            _colorModesBk.Clear();
            _colorTemperaturesBk.Clear();
            _gainsBk.Clear();
        }
    }

}
