using System;

namespace Jallador.Runtime
{
    /// <summary>
    /// Codes one field of an object with an <see cref="ICoder"/> (writing or reading).
    /// </summary>
    public class FieldCoder
    {
        private int m_order;
        private string m_name;
        private Action<ICoder, object> m_code;

        public FieldCoder(int order, string name, Action<ICoder, object> code)
        {
            m_order = order;
            m_name = name;
            m_code = code;
        }

        public int Order { get { return m_order; } }

        public string Name { get { return m_name; } }

        /// <summary>
        /// Codes the field of the given object.
        /// </summary>
        public Action<ICoder, object> Code { get { return m_code; } }
    }
}
