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
    }
}
