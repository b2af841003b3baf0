/*
 * A read-only list that keeps its own array copy and bases equality and hash code on the elements
 * in order. Two lists with equal items compare equal.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace ScreenInStyleCommon.Types;

/// <summary>
/// 要素の値で等価比較される読み取り専用リスト。
/// </summary>
public sealed class ValueList<T> : IReadOnlyList<T>, IEquatable<ValueList<T>>
{
    private readonly T[] _items;

    public static ValueList<T> Empty { get; } = new ValueList<T>(Array.Empty<T>());

    public ValueList(IEnumerable<T> items)
    {
        if (items == null)
        {
            throw new ArgumentNullException(nameof(items));
        }

        // An array source is cloned, and any other sequence is copied once into a new array. Later
        // changes to the source never reach this list.
        _items = items is T[] array ? (T[])array.Clone() : new List<T>(items).ToArray();
    }

    public int Count => _items.Length;

    public T this[int index] => _items[index];

    public bool Equals(ValueList<T>? other)
    {
        if (ReferenceEquals(this, other))
        {
            return true;
        }

        // Lists of different lengths are unequal without any element comparison.
        if (other is null || Count != other.Count)
        {
            return false;
        }

        // The default comparer uses T's own Equals and handles null elements.
        var comparer = EqualityComparer<T>.Default;
        for (int i = 0; i < _items.Length; i++)
        {
            if (!comparer.Equals(_items[i], other._items[i]))
            {
                return false;
            }
        }

        return true;
    }

    public override bool Equals(object? obj) => obj is ValueList<T> other && Equals(other);

    public override int GetHashCode()
    {
        // The hash depends on order. With int items {1,2}: 17*31+1=528, then 528*31+2=16370. With
        // {2,1} it is 16400. Overflow wraps silently in the default unchecked context.
        int hash = 17;
        var comparer = EqualityComparer<T>.Default;
        foreach (T item in _items)
        {
            hash = hash * 31 + comparer.GetHashCode(item!);
        }

        return hash;
    }

    /// <summary>
    /// Both conversions copy, so each implicit use allocates a new array.
    /// </summary>
    public static implicit operator ValueList<T>(T[] items) => new ValueList<T>(items);

    public static implicit operator ValueList<T>(List<T> items) => new ValueList<T>(items);

    public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)_items).GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();
}
