using System.Collections.Generic;
using System.Linq;

namespace Jallador.State
{
    /// <summary>
    /// A state holding its own copy of a list; lists are equal element by element.
    /// </summary>
    public class ListState<T> : ValueState<List<T>>
    {
        protected override bool AreEqual(List<T> a, List<T> b)
        {
            return a == null || b == null ? a == b : a.SequenceEqual(b);
        }

        protected override List<T> Copy(List<T> value)
        {
            return value == null ? null : new List<T>(value);
        }
    }
}
