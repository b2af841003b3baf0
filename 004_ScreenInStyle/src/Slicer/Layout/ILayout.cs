using System.Drawing;
using ScreenInStyle.Common.Layout;

namespace ScreenInStyle.Slicer.Layout
{
    /// <summary>
    /// Common interface of the layouts that divide a screen into regions.
    /// </summary>
    public interface ILayout
    {
        /// <summary>
        /// Layout identifier.
        /// </summary>
        string Id { get; }

        /// <summary>
        /// Layout names of each language.
        /// </summary>
        Dictionary<string, string> Names { get; }

        /// <summary>
        /// Get the name of layout from culture.
        /// </summary>
        string NameFor(System.Globalization.CultureInfo culture);

        /// <summary>
        /// Calculate the layout for <paramref name="region"/>.
        /// </summary>
        Regions GetRegions(Rectangle region);

        /// <summary>
        /// Clone the layout data.
        /// </summary>
        ILayout Clone();
    }
}
