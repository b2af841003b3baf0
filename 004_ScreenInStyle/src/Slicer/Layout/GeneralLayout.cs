using System.Drawing;
using Newtonsoft.Json;
using ScreenInStyle.Common.Layout;

namespace ScreenInStyle.Slicer.Layout
{
    /// <summary>
    /// Common interface for getting layout information.
    /// </summary>
    public abstract class GeneralLayout : ILayout
    {
        /// <summary>
        /// Layout names
        /// </summary>
        [JsonProperty("name")] //For editting in editor
        public Dictionary<string, string> Names { get; protected set; }

        /// <summary>
        /// Layout identifier.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; protected set; }

        /// <summary>
        /// Construct a general layout 
        /// </summary>
        /// <param name="names">Name of each language</param>
        /// <param name="id">A unique identifier of layout</param>
        public GeneralLayout(Dictionary<string, string> names, string id)
        {
            // No copy is taken; the dictionary stays shared with the caller.
            Names = names;
            Id = id;
        }

        /// <summary>
        /// Get the name of layout from culture.
        /// </summary>
        /// <param name="culture">Culture to get the name from</param>
        /// <returns>Layout name optimized for culture.</returns>
        public string NameFor(System.Globalization.CultureInfo culture)
        {
            // Lookup order is the culture's two-letter language code, then "en", then the first
            // stored entry. Example: for "fr-CA" with only "en" and "ja" stored, the "en" name is
            // returned. An empty Names makes First throw InvalidOperationException.
            return Names.GetValueOrDefault(culture.TwoLetterISOLanguageName) ?? Names.GetValueOrDefault("en") ?? Names.First().Value;
        }

        /// <summary>
        /// Calculate the layout for <paramref name="region"/>.
        /// </summary>
        /// <param name="region">The region to apply the layout.</param>
        /// <returns>Layout of regions.</returns>
        public abstract Regions GetRegions(Rectangle region);

        /// <summary>
        /// Clone the layout data.
        /// </summary>
        /// <returns>Copy of this layout data</returns>
        public abstract ILayout Clone();
    }
}
