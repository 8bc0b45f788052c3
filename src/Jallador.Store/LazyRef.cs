using System;

namespace Jallador.Store
{
    /// <summary>
    /// A typed reference to a stored object (the function that would load it is not kept: nothing
    /// loads through the reference).
    /// </summary>
    public class LazyRef
    {
        private Guid m_primaryKey;
        private Type m_type;

        /// <summary>
        /// A reference to the object of the given type and key, loaded by the given function.
        /// </summary>
        public LazyRef(Guid primaryKey, Type type, Func<IPrimaryKey> load)
        {
            m_primaryKey = primaryKey;
            m_type = type;
        }

        /// <summary>
        /// The primary key of the referenced object.
        /// </summary>
        public Guid PrimaryKey
        {
            get { return m_primaryKey; }
        }

        /// <summary>
        /// The type of the referenced object.
        /// </summary>
        public Type Type
        {
            get { return m_type; }
        }
    }
}
