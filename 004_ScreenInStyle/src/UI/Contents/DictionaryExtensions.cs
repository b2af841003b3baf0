namespace ScreenInStyle.UI.Contents;

/// <summary>
/// Reading navigation parameters and name tables held as <see cref="IDictionary{TKey, TValue}"/>.
/// </summary>
public static class DictionaryExtensions
{
    /// <summary>
    /// Reads <paramref name="key"/> as <typeparamref name="TOut"/> (e.g. a Shell query parameter).
    /// False, and default, when the key is missing or its value is of another type.
    /// </summary>
    public static bool TryGetValueAs<TKey, TValue, TOut>(this IDictionary<TKey, TValue> dictionary, TKey key, out TOut value)
    {
        if (dictionary.TryGetValue(key, out var v) && v is TOut typed)
        {
            value = typed;
            return true;
        }
        value = default!;
        return false;
    }

    /// <summary>
    /// The value of <paramref name="key"/>, or default when it is missing.
    /// </summary>
    public static TValue? GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        => dictionary.TryGetValue(key, out var value) ? value : default;
}
