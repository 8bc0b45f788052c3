using System;

namespace Jallador.Control
{
    /// <summary>
    /// The control type and binder type registered for a state type.
    /// </summary>
    public class ControlBinderInfo
    {
        private Type m_controlType;
        private Type m_binderType;

        public static ControlBinderInfo Create(Type controlType, Type binderType)
        {
            return new ControlBinderInfo { m_controlType = controlType, m_binderType = binderType };
        }

        public Type ControlType { get { return m_controlType; } }

        public Type BinderType { get { return m_binderType; } }
    }
}
