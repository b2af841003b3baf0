/*
 * Provides the shared base for picture-by-picture and picture-in-picture layouts, holding
 * localized group and name tables and display settings read from JSON. It also defines a converter
 * that picks the concrete layout class from the JSON "type" field. Subclasses supply the type
 * string, region computation and cloning. The converter's two switches must stay in step so that a
 * written identifier reads back to the same class.
 */
using Newtonsoft.Json;
using ScreenInStyle.Common.Layout;
using ScreenInStyle.Slicer.Layout;
using System.Drawing;
using System.Globalization;

namespace ScreenInStyle.Hotkey.Layout
{
    public abstract class PbyPPinPLayout : IPbyPPinPLayout, ILayout
    {
        #region properties

        public string Id { get; protected set; }

        [JsonProperty("group")]
        public Dictionary<string, string> Groups { get; protected set; }

        [JsonProperty("name")]
        public Dictionary<string, string> Names { get; protected set; }

        [JsonProperty("displayMode")]
        public uint DisplayMode { get; protected set; }

        [JsonProperty("layout")]
        public uint Layout { get; protected set; }

        [JsonProperty("pinpWindowPos")]
        public uint? PinPWindowPos { get; protected set; }

        #endregion

        protected PbyPPinPLayout(
            string id,
            Dictionary<string, string> groups,
            Dictionary<string, string> names
        )
        {
            Id = id;
            Groups = groups;
            Names = names;
        }

        #region methods

        /// <summary>
        /// Looks up by two-letter language, then English, then the first entry; for example a fr-CA
        /// culture tries "fr" before "en". An empty Groups dictionary makes First throw.
        /// </summary>
        public string GroupFor(CultureInfo culture)
            => Groups.GetValueOrDefault(culture.TwoLetterISOLanguageName)
                ?? Groups.GetValueOrDefault("en")
                ?? Groups.First().Value;

        /// <summary>
        /// Uses the same fallback order as GroupFor, applied to the name table.
        /// </summary>
        public string NameFor(CultureInfo culture)
             => Names.GetValueOrDefault(culture.TwoLetterISOLanguageName)
                 ?? Names.GetValueOrDefault("en")
                 ?? Names.First().Value;

        #endregion


        #region ILayout

        public abstract string Type { get; }
        public abstract Regions GetRegions(Rectangle region);
        public abstract Regions GetEditRegions(Rectangle region);
        public abstract ILayout Clone();

        #endregion
    }

    public class PbyPPinPLayoutConverter : AppSettings.Converters.TypedInterfaceConverter
    {
        protected override string TypeKey => "type";

        protected override Type[] ConversionTypes => new Type[] { typeof(IPbyPPinPLayout) };

        /// <summary>
        /// Unknown identifiers return null instead of throwing.
        /// </summary>
        protected override Type GetType(string identifier)
        {
            return identifier switch
            {
                "grid" => typeof(GridLayout),
                "canvas" => typeof(ScreenInStyle.Models.PbyPPinP.CanvasLayout),
                _ => null
            };
        }

        /// <summary>
        /// Any object other than the two known layout classes throws NotSupportedException, so a
        /// new layout type needs an entry in both this switch and GetType.
        /// </summary>
        protected override string GetIdentifier(object obj)
        {
            return obj switch
            {
                GridLayout => "grid",
                ScreenInStyle.Models.PbyPPinP.CanvasLayout => "canvas",
                _ => throw new NotSupportedException("Not supported class.")
            };
        }
    }
}
