using System.Collections.Generic;

namespace Jallador.Store
{
    /// <summary>
    /// An object that refers to other stored objects.
    /// </summary>
    public interface IForeignKeys
    {
        /// <summary>
        /// The stored objects this one refers to.
        /// </summary>
        IEnumerable<LazyRef> ForeignKeys { get; }
    }
}
