using System.Linq;

namespace Jallador.State
{
    /// <summary>
    /// A state holding its own copy of an array; arrays are equal element by element.
    /// </summary>
    public class ArrayState<T> : ValueState<T[]>
    {
        protected override bool AreEqual(T[] a, T[] b)
        {
            return a == null || b == null ? a == b : a.SequenceEqual(b);
        }

        protected override T[] Copy(T[] value)
        {
            return value == null ? null : (T[])value.Clone();
        }
    }
}
