using System;

namespace Jallador.Store
{
    /// <summary>
    /// A typed reference to a stored object, loaded only when asked for.
    /// </summary>
    public class LazyRef
    {
        private Guid m_primaryKey;
        private Type m_type;
        private Func<IPrimaryKey> m_load;

        /// <summary>
        /// A reference to the object of the given type and key, loaded by the given function.
        /// </summary>
        public LazyRef(Guid primaryKey, Type type, Func<IPrimaryKey> load)
        {
            m_primaryKey = primaryKey;
            m_type = type;
            m_load = load;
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

        /// <summary>
        /// The referenced object, loaded now (null if it cannot be loaded).
        /// </summary>
        public IPrimaryKey Value
        {
            get { return m_load(); }
        }
    }
}
