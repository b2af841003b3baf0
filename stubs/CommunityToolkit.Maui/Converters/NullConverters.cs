// Stands in for CommunityToolkit.Maui's IsNullConverter, IsNotNullConverter, IsStringNotNullOrEmptyConverter, IsListNullOrEmptyConverter and IsListNotNullOrEmptyConverter.
using System.Collections;
using System.Globalization;

namespace CommunityToolkit.Maui.Converters;

/// <summary>
/// The converters here go one way only.
/// </summary>
public abstract class BaseConverterOneWay : IValueConverter
{
    public abstract object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture);

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException($"{GetType().Name} converts one way only.");
}

public class IsNullConverter : BaseConverterOneWay
{
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value is null;
}

public class IsNotNullConverter : BaseConverterOneWay
{
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value is not null;
}

public class IsStringNotNullOrEmptyConverter : BaseConverterOneWay
{
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is null or string ? !string.IsNullOrEmpty((string?)value) : throw new ArgumentException("Value should be of type string", nameof(value));
}

public class IsListNullOrEmptyConverter : BaseConverterOneWay
{
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => IsNullOrEmpty(value);

    internal static bool IsNullOrEmpty(object? value) => value switch
    {
        null => true,
        IEnumerable list => !list.GetEnumerator().MoveNext(),
        _ => throw new ArgumentException("Value should be of type IEnumerable", nameof(value)),
    };
}

public class IsListNotNullOrEmptyConverter : BaseConverterOneWay
{
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => !IsListNullOrEmptyConverter.IsNullOrEmpty(value);
}
