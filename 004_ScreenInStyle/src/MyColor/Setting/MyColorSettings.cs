/*
 * Holds the MyColor enabled and auto-apply flags and the configuration; it raises SettingChanged
 * only when NotifyChange is called, and ToString returns its JSON serialization.
 */
using Newtonsoft.Json;
using ScreenInStyle.AppSettings;
using System;

namespace ScreenInStyle.MyColor.Setting
{
    public class MyColorSettings : IObservableSetting
    {
        public event EventHandler? SettingChanged;

        public bool Enabled { get; set; }

        public bool AutoApply { get; set; }

        public MyColorConfiguration? Configuration { get; set; }

        public void NotifyChange()
        {
            SettingChanged?.Invoke(this, EventArgs.Empty);
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
