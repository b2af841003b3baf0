/*
 * Holds LINQ-style helpers. NonNull drops null entries, and its value-type overload also unwraps
 * Nullable<T>. ForEach runs an action on every element, optionally with a zero-based index.
 */
namespace ScreenInStyle
{
    internal static class LinqExtensions
    {
        /// <summary>
        /// Extract non-null objects from collection.
        /// </summary>
        public static IEnumerable<T> NonNull<T>(this IEnumerable<T> sequence) where T : class
        {
            return sequence.Where(x => x != null).Select(x => x);
        }

        /// <summary>
        /// Extract non-null value from collection.
        /// </summary>
        public static IEnumerable<T> NonNull<T>(this IEnumerable<T?> sequence) where T : struct
        {
            return sequence.Where(x => x != null).Select(x => x!.Value);
        }

        public static void ForEach<T>(this IEnumerable<T> sequence, Action<T> action)
        {
            foreach (var source in sequence)
            {
                action(source);
            }
        }

        public static void ForEach<T>(this IEnumerable<T> sequence, Action<T, int> action)
        {
            var index = 0;
            foreach (var source in sequence)
            {
                // The check runs before index++, so the index never wraps to a negative number.
                // Indices 0 through int.MaxValue − 1 are passed, and the element that would get
                // index int.MaxValue throws.
                if (index >= int.MaxValue)
                {
                    throw new OverflowException("The number of elements in sequence is larger than Int32.MaxValue");
                }
                action(source, index++);
            }
        }
    }
}
