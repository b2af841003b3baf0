using ScreenInStyle.AppSettings.Converters;

namespace ScreenInStyle.Slicer.Layout
{
    /// <summary>
    /// Maps concrete layout classes to the string stored under the "type" key and back. A new
    /// layout class needs an entry in both GetType and GetIdentifier.
    /// </summary>
    public class LayoutConverter : TypedInterfaceConverter
    {
        /// <summary>
        /// Key value of the layout type
        /// </summary>
        protected override string TypeKey => "type";

        /// <summary>
        /// Convertible type
        /// </summary>
        protected override Type[] ConversionTypes { get; } =
        [
            typeof(ILayout)
        ];

        /// <summary>
        /// Convert from string to layout class.
        /// </summary>
        /// <param name="identifier">Identifier to get the type from.</param>
        /// <returns>Converted type.</returns>
        protected override Type? GetType(string identifier)
        {
            // Any identifier other than "grid" yields null.
            if (identifier == "grid") return typeof(GridLayout);
            else return null;
        }

        /// <summary>
        /// Convert from layout class to string.
        /// </summary>
        /// <param name="obj">Object to calculate string</param>
        /// <returns>Identifier of the object.</returns>
        protected override string GetIdentifier(object obj)
        {
            // Writing any layout class other than GridLayout throws NotSupportedException.
            return obj switch
            {
                GridLayout _ => "grid",
                _ => throw new NotSupportedException("Not supported class."),
            };
        }
    }
}
