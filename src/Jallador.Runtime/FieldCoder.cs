using System;

namespace Jallador.Runtime
{
    /// <summary>
    /// Codes one field of an object with an <see cref="ICoder"/> (writing or reading).
    /// </summary>
    public class FieldCoder
    {
        private Action<ICoder, object> m_code;

        /// <summary>
        /// The coder of a field; order and name are not kept (coders run in enumeration order).
        /// </summary>
        public FieldCoder(int order, string name, Action<ICoder, object> code)
        {
            m_code = code;
        }

        /// <summary>
        /// Codes the field of the given object.
        /// </summary>
        public Action<ICoder, object> Code { get { return m_code; } }
    }
}
