/*
 * Matches a layout entry, read from JSON, to a device by its model and serial. Type works out how
 * wide the entry applies, and IsApplicableFor uses that scope to compare.
 */
using Newtonsoft.Json;
using System;

namespace ScreenInStyle.Models.Settings
{
    public class SlicerConfigItem
    {
        public static class Constants
        {
            public static readonly string AnyKey = "any";
        }

        [JsonProperty("model")]
        public string Product { get; set; }

        [JsonProperty("serial")]
        public string Serial { get; set; }

        [JsonProperty("layoutId")]
        public string LayoutId { get; set; }

        [JsonIgnore]
        public ConfigType Type
        {
            get
            {
                // Model is checked first, so a model of "Any" with serial "X1" gives All. A null
                // model or serial makes this throw.
                if (Product.ToLower() == Constants.AnyKey) return ConfigType.All;
                if (Serial.ToLower() == Constants.AnyKey) return ConfigType.Product;
                return ConfigType.Specific;
            }
        }

        public bool IsApplicableFor(string product, string serial)
        {
            switch (Type)
            {
                case ConfigType.All: return true;
                // These comparisons are exact and case-sensitive, unlike the case-insensitive
                // "any" check.
                case ConfigType.Product: return Product == product;
                case ConfigType.Specific: return Product == product && Serial == serial;
                default: return false;
            }
        }
    }
}
