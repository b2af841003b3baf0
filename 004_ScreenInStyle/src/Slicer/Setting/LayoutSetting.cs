using CommunityToolkit.Maui.Core.Extensions;
using Newtonsoft.Json;
using ScreenInStyle.MonitorManagement;
using CommunityToolkit.Maui.Views;
using ScreenInStyle.AppSettings.Converters;

namespace ScreenInStyle.Slicer.Setting
{
    /// <summary>
    /// Stores the layout settings of users
    /// </summary>
    /// <param name="LayoutId">Identifier of the layout</param>
    /// <param name="Target">The monitor to be applied with the layout</param>
    public record LayoutSetting(string LayoutId,
        [property: JsonConverter(typeof(SingleTypeInterfaceConverter<IMonitor, MonitorIdentifier>))] IMonitor Target)
    {
        /// <summary>
        /// Wildcard accepted in Target.Product or Target.Serial.
        /// </summary>
        public static class Constants
        {
            /// <summary>
            /// Key that represents any product/serial number.
            /// </summary>
            public static readonly string AnyKey = "any";
        }

        /// <summary>
        /// Type of configuration to be applied
        /// </summary>
        [JsonIgnore]
        public ConfigType Type
        {
            get
            {
                // Product is checked first, so a Product of "any" matches every monitor whatever
                // the serial. The check ignores case, so "ANY" counts too.
                if(Target.Product.ToLower() == Constants.AnyKey){
                    return ConfigType.All;
                }else if(Target.Serial.ToLower() == Constants.AnyKey){
                    return ConfigType.Product;
                }else{
                    return ConfigType.Specific;
                }
            }
        }

        /// <summary>
        /// Check if this is applicable to the given monitor 
        /// </summary>
        /// <param name="monitor">Monitor to be checked</param>
        /// <returns>True if <paramref name="monitor"/> is applicable; otherwise false.</returns>
        public bool IsApplicableFor(IMonitor monitor)
        {
            // Unlike the wildcard check, these product and serial comparisons are exact and
            // case-sensitive.
            switch(Type){
                case ConfigType.All:
                    return true;
                case ConfigType.Product:
                    return Target.Product == monitor.Product;
                case ConfigType.Specific:
                    return Target.Product == monitor.Product && Target.Serial == monitor.Serial;
                default:
                    return false;
            }
        }
    }
}
