// Stands in for CommunityToolkit.Maui's InvertedBoolConverter, BoolToObjectConverter, IntToBoolConverter and VariableMultiValueConverter.
using System.Globalization;

namespace CommunityToolkit.Maui.Converters;

public class InvertedBoolConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => !AsBool(value);

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => !AsBool(value);

    private static bool AsBool(object? value)
        => value is bool b ? b : throw new ArgumentException("Value should be of type bool", nameof(value));
}

public class BoolToObjectConverter : IValueConverter
{
    public object? TrueObject { get; set; }

    public object? FalseObject { get; set; }

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is bool b ? (b ? TrueObject : FalseObject) : throw new ArgumentException("Value should be of type bool", nameof(value));

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (Equals(value, TrueObject))
            return true;
        if (Equals(value, FalseObject))
            return false;
        throw new ArgumentException("Value is neither TrueObject nor FalseObject", nameof(value));
    }
}

public class IntToBoolConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is int i ? i != 0 : throw new ArgumentException("Value should be of type int", nameof(value));

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is bool b ? (b ? 1 : 0) : throw new ArgumentException("Value should be of type bool", nameof(value));
}

public enum MultiBindingCondition
{
    None,
    All,
    Any,
}

/// <summary>
/// True when the bound bools meet ConditionType: none, all or any of them true.
/// </summary>
public class VariableMultiValueConverter : IMultiValueConverter
{
    public MultiBindingCondition ConditionType { get; set; }

    public object? Convert(object?[]? values, Type targetType, object? parameter, CultureInfo culture)
    {
        if (values == null || values.Length == 0)
            return false;

        var bool_values = values.OfType<bool>().ToArray();
        if (bool_values.Length != values.Length)
            return false;

        var count = bool_values.Count(v => v);
        return ConditionType switch
        {
            MultiBindingCondition.All => count == bool_values.Length,
            MultiBindingCondition.None => count == 0,
            MultiBindingCondition.Any => count >= 1,
            _ => false,
        };
    }

    /// <summary>
    /// Only true under All goes back, as true for every source.
    /// </summary>
    public object?[]? ConvertBack(object? value, Type[] targetTypes, object? parameter, CultureInfo culture)
    {
        if (value is not bool bool_value || targetTypes.Any(t => !t.IsAssignableFrom(typeof(bool))))
            return null;

        return bool_value && ConditionType == MultiBindingCondition.All
            ? Enumerable.Repeat<object?>(true, targetTypes.Length).ToArray()
            : null;
    }
}
