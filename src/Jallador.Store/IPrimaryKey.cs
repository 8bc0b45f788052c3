using System;

namespace Jallador.Store
{
    /// <summary>
    /// An object identified by a primary key.
    /// </summary>
    public interface IPrimaryKey
    {
        /// <summary>
        /// The key of the object in its store.
        /// </summary>
        Guid PrimaryKey { get; }
    }
}
