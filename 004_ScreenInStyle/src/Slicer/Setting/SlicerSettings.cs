using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

using ScreenInStyle.AppSettings;
using ScreenInStyle.AppSettings.Converters;
using ScreenInStyle.MonitorManagement;
using ScreenInStyle.Slicer.Layout;

namespace ScreenInStyle.Slicer.Setting
{
    /// <summary>
    /// Serialized with Newtonsoft.Json, and ToString returns that JSON. Changing a property raises
    /// nothing; listeners hear of changes only when NotifyChange is called.
    /// </summary>
    public class SlicerSettings : IObservableSetting
    {
        /// <summary>
        /// The enabled state of Screen In Style.
        /// </summary>
        [JsonProperty("Enabled")]
        public bool Enabled { get; set; } = false;

        /// <summary>
        /// Activate Screen In Style via mouse right-click.
        /// </summary>
        [JsonProperty("ActivateByMouseRightClick")]
        public bool ActivateByMouseRightClick { get; set; } = false;

        /// <summary>
        /// Notify that the setting value has been changed.
        /// </summary>
        public void NotifyChange()
        {
            SettingChanged?.Invoke(this, EventArgs.Empty);
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }

        [JsonProperty("LayoutSettings")]
        public List<LayoutSetting> LayoutSettings { get; init; } = [];

        /// <summary>
        /// Each entry goes through LayoutConverter, which maps the layout to an identifier under
        /// the "type" key so the concrete class can be rebuilt from this interface-typed list.
        /// </summary>
        [JsonProperty(PropertyName = "CustomLayouts", ItemConverterType=typeof(LayoutConverter))]
        public List<ILayout> CustomLayouts {get; init;} = [];

        public event EventHandler? SettingChanged;
    }
}
