/*
 * Sequence helpers: NonNull lazily drops null entries, unwrapping nullable values in the struct
 * overload, and ForEach eagerly runs an action on each item, optionally with its zero-based index.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ScreenInStyleCommon.Common;

public static class LinqExtensions
{
    public static IEnumerable<T> NonNull<T>(this IEnumerable<T?> sequence)
        where T : class =>
        sequence
            .Where(x => x is not null)
            .Select(x => x!);

    public static IEnumerable<T> NonNull<T>(this IEnumerable<T?> sequence)
        where T : struct =>
        sequence
            .Where(x => x is not null)
            .Select(x => x!.Value);

    public static void ForEach<T>(this IEnumerable<T> sequence, Action<T> action)
    {
        foreach (var item in sequence)
        {
            action(item);
        }
    }

    public static void ForEach<T>(this IEnumerable<T> sequence, Action<T, int> action)
    {
        int count = 0;
        foreach (var item in sequence)
        {
            // Indexes run from 0 to int.MaxValue - 1; the item that would need int.MaxValue throws
            // before count++ could wrap to a negative number.
            if (count >= int.MaxValue)
            {
                throw new OverflowException($"The number of elements in {nameof(sequence)} is larger than Int32.MaxValue");
            }

            action(item, count++);
        }
    }
}
