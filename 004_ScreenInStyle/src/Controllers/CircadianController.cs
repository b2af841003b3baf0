using ScreenInStyle.Models;
using ScreenInStyle.Models.Settings;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ScreenInStyle.Controllers
{
    /// <summary>
    /// Circadian: the colour temperature of the monitors in the Circadian colour mode follows the
    /// time of day, from the highest temperature at maxTime to the lowest at minTime and back.
    /// The day is taken in 30-minute steps (time id 0 = 00:00 … 47 = 23:30).
    /// </summary>
    public class CircadianController
    {
        public const uint TimeIdCount = 48;

        private object _lockObject;
        private bool _isReported;
        private bool _isPreviewReported;
        private uint? _lastTimeId;

        public CircadianController()
        {
            init();
        }

        public void init()
        {
            _lockObject = new object();
            _isReported = false;
            _isPreviewReported = false;
            _lastTimeId = null;
        }

        public void start()
        {
            addCircadianReport(false);
        }

        /// <summary>
        /// The gains are set again on the next doWork; isPreview: from the settings being edited.
        /// </summary>
        public void addCircadianReport(bool isPreview)
        {
            lock (_lockObject)
            {
                _isReported = true;
                _isPreviewReported = isPreview;
            }
        }

        /// <summary>
        /// Shows the colour of the preview time of the settings being edited.
        /// </summary>
        public void addPreviewReport()
        {
            addCircadianReport(true);
        }

        /// <summary>
        /// The settings being edited changed: their colour is shown for the preview time.
        /// </summary>
        public void addUpdateGainsAndPreviewReport()
        {
            addCircadianReport(true);
        }

        /// <summary>
        /// Editing ended: the saved settings apply again.
        /// </summary>
        public void onOK()
        {
            addCircadianReport(false);
        }

        /// <summary>
        /// Runs on the monitor loop: on a report, and whenever the time id changes.
        /// </summary>
        public void doWork()
        {
            bool isReported;
            bool isPreview;
            lock (_lockObject)
            {
                isReported = _isReported;
                isPreview = _isPreviewReported;
                _isReported = false;
            }
            uint timeId = getTimeId(DateTime.Now);
            // While the Circadian page shows a preview, the time of day does not replace it.
            bool isTimeChanged = timeId != _lastTimeId && !App.appController.windowController.isCircadian();
            if (isReported || isTimeChanged)
            {
                _lastTimeId = timeId;
                updateGains(isPreview && App.appController.windowController.isCircadian());
            }
        }

        /// <summary>
        /// Sets the gains of every monitor in the Circadian colour mode for the colour temperature
        /// of now (isPreview: of the preview time of the settings being edited).
        /// </summary>
        public void updateGains(bool isPreview)
        {
            var settingController = App.appController.settingController;
            CircadianConfig config = isPreview ? settingController.circadianConfigTemp : settingController.circadianConfig;
            if (!config.circadianEnabled)
            {
                return;
            }
            uint timeId = isPreview ? config.previewTimeId : getTimeId(DateTime.Now);
            uint colorTemperature = getColorTemperature(config, timeId);
            App.appController.logController.logger.Debug("circadian: " + timeId.ToString() + " " + colorTemperature.ToString());

            var monitorController = App.appController.monitorController;
            lock (monitorController.lockObject)
            {
                foreach (Monitor monitor in monitorController.supportedMonitorList())
                {
                    if (!monitor.isSucceededGetgainOfEachColorTemperature || monitor.gainOfEachColorTemperature == null || monitor.gainOfEachColorTemperature.Count == 0)
                    {
                        continue;
                    }
                    if (monitorController.getColorMode(monitor.serial, monitor.product) != (uint)ColorMode.ColorModeId.Circadian)
                    {
                        continue;
                    }
                    var gain = getGain(monitor.gainOfEachColorTemperature, colorTemperature);
                    monitorController.setGain(monitor.serial, monitor.product, gain.Item1, gain.Item2, gain.Item3);
                }
            }
        }

        public static uint getTimeId(DateTime time)
        {
            return (uint)(time.Hour * 2 + time.Minute / 30);
        }

        /// <summary>
        /// The temperature changes linearly from maxColorTemperature at maxTime to
        /// minColorTemperature at minTime, and back over the rest of the day.
        /// </summary>
        public static uint getColorTemperature(CircadianConfig config, uint timeId)
        {
            const int minutesOfDay = 24 * 60;
            int now = (int)(timeId % TimeIdCount) * 30;
            int maxTime = parseMinutes(config.maxTime);
            int minTime = parseMinutes(config.minTime);
            double max = config.maxColorTemperature;
            double min = config.minColorTemperature;

            int falling = (minTime - maxTime + minutesOfDay) % minutesOfDay;
            int sinceMax = (now - maxTime + minutesOfDay) % minutesOfDay;
            double temperature;
            if (falling == 0)
            {
                temperature = max;
            }
            else if (sinceMax <= falling)
            {
                temperature = max + (min - max) * sinceMax / falling;
            }
            else
            {
                temperature = min + (max - min) * (sinceMax - falling) / (minutesOfDay - falling);
            }
            return (uint)Math.Round(temperature);
        }

        private static int parseMinutes(string time)
        {
            var parsed = DateTime.ParseExact(time, "HH:mm", CultureInfo.InvariantCulture);
            return parsed.Hour * 60 + parsed.Minute;
        }

        /// <summary>
        /// The gains for colorTemperature, interpolated between the monitor's nearest defined
        /// temperatures; outside them, the nearest one.
        /// </summary>
        public static Tuple<uint, uint, uint> getGain(Dictionary<uint, Tuple<uint, uint, uint>> gains, uint colorTemperature)
        {
            var lower = gains.Keys.Where(t => t <= colorTemperature).DefaultIfEmpty(gains.Keys.Min()).Max();
            var upper = gains.Keys.Where(t => t >= colorTemperature).DefaultIfEmpty(gains.Keys.Max()).Min();
            if (lower == upper)
            {
                return gains[lower];
            }
            double ratio = (colorTemperature - (double)lower) / (upper - lower);
            Func<uint, uint, uint> mix = (a, b) => (uint)Math.Round(a + (b - (double)a) * ratio);
            return Tuple.Create(mix(gains[lower].Item1, gains[upper].Item1), mix(gains[lower].Item2, gains[upper].Item2), mix(gains[lower].Item3, gains[upper].Item3));
        }
    }
}
