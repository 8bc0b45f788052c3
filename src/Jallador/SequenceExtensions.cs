using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Jallador
{
    /// <summary>
    /// Extensions on sequences, visible in every Jallador namespace.
    /// </summary>
    public static class SequenceExtensions
    {
        /// <summary>
        /// Runs the action on each element, at once.
        /// </summary>
        public static void Run<T>(this IEnumerable<T> sequence, Action<T> action)
        {
            foreach (var item in sequence) action(item);
        }

        /// <summary>
        /// The elements, cast to T.
        /// </summary>
        public static IEnumerable<T> ToIEnumerableOfT<T>(this IEnumerable sequence)
        {
            return sequence.Cast<T>();
        }

        public static IEnumerable<T> ToIEnumerableOfT<T>(this IEnumerable<T> sequence)
        {
            return sequence;
        }

        /// <summary>
        /// A sequence of the one value.
        /// </summary>
        public static IEnumerable<T> IntoIEnumerable<T>(this T value)
        {
            return new[] { value };
        }

        /// <summary>
        /// The elements as an array (evaluated at once, easy to inspect while debugging).
        /// </summary>
        public static T[] ToArrayDebug<T>(this IEnumerable<T> sequence)
        {
            return sequence.ToArray();
        }
    }
}
