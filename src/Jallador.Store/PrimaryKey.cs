using System;

namespace Jallador.Store
{
    /// <summary>
    /// The type of a stored object whose primary key is given (only the type is read).
    /// </summary>
    public class PrimaryKey
    {
        private Type m_type;

        /// <summary>
        /// The key of the object of the given type.
        /// </summary>
        public static PrimaryKey Create(Type type, Guid key)
        {
            return new PrimaryKey { m_type = type };
        }

        /// <summary>
        /// The type of the object.
        /// </summary>
        public Type Type
        {
            get { return m_type; }
        }
    }
}
