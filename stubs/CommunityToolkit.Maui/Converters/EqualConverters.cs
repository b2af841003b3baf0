// Stands in for CommunityToolkit.Maui's IsEqualConverter and IsNotEqualConverter: compare the value with the ConverterParameter.
using System.Globalization;

namespace CommunityToolkit.Maui.Converters;

public class IsEqualConverter : BaseConverterOneWay
{
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => Equals(value, parameter);
}

public class IsNotEqualConverter : BaseConverterOneWay
{
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => !Equals(value, parameter);
}
