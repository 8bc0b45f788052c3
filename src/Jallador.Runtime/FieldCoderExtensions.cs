using System.Collections.Generic;

namespace Jallador.Runtime
{
    /// <summary>
    /// Helpers for field coder lists.
    /// </summary>
    public static class FieldCoderExtensions
    {
        /// <summary>
        /// Marks the coders of the base class, to which a subclass Concats its own:
        /// <c>base.GetFieldCoders().Base().Concat(own)</c>. The coders run in enumeration order
        /// (the order numbers of each class level start at 0 and are not used), so the base-class
        /// coders run first and this returns them unchanged.
        /// </summary>
        public static IEnumerable<FieldCoder> Base(this IEnumerable<FieldCoder> coders)
        {
            return coders;
        }
    }
}
