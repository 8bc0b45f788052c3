using System.Collections.Generic;
using System.Linq;

namespace Jallador.Runtime
{
    /// <summary>
    /// Helpers on lists and sequences.
    /// </summary>
    public static class ListFun
    {
        /// <summary>
        /// Appends count copies of the value.
        /// </summary>
        public static void AddRange<T>(List<T> list, T value, int count)
        {
            for (int i = 0; i < count; i++) list.Add(value);
        }

        /// <summary>
        /// The first count elements as a list.
        /// </summary>
        public static List<T> TakeToList<T>(this IEnumerable<T> sequence, int count)
        {
            return sequence.Take(count).ToList();
        }
    }
}
