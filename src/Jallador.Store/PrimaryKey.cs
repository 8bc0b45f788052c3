using System;

namespace Jallador.Store
{
    /// <summary>
    /// The type and primary key of a stored object.
    /// </summary>
    public class PrimaryKey
    {
        private Type m_type;
        private Guid m_key;

        private PrimaryKey(Type type, Guid key)
        {
            m_type = type;
            m_key = key;
        }

        /// <summary>
        /// The key of the object of the given type.
        /// </summary>
        public static PrimaryKey Create(Type type, Guid key)
        {
            return new PrimaryKey(type, key);
        }

        /// <summary>
        /// The type of the object.
        /// </summary>
        public Type Type
        {
            get { return m_type; }
        }

        /// <summary>
        /// The primary key of the object.
        /// </summary>
        public Guid Key
        {
            get { return m_key; }
        }
    }
}
