using System;
using System.Runtime.CompilerServices;

namespace Jallador.Runtime
{
    /// <summary>
    /// Sender ids of objects.
    /// </summary>
    public static class HashGuidExtensions
    {
        /// <summary>
        /// A Guid made from the object's identity hash code: the same for the same object, but
        /// (as hash codes) not certainly unique, hence deprecated.
        /// </summary>
        public static Guid GetHashGuidDeprecated(this object self)
        {
            return new Guid(RuntimeHelpers.GetHashCode(self), 0, 0, new byte[8]);
        }
    }
}
