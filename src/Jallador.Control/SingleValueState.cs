using System.Collections.Generic;

namespace Jallador.Control
{
    /// <summary>
    /// A state holding one value; <see cref="ValueChanged"/> tells whether it changed
    /// since the last <see cref="ResetAccumulatedState"/>.
    /// </summary>
    public class SingleValueState<T> : IState
    {
        private T m_value;
        private bool m_valueChanged;

        public T Value
        {
            get { return m_value; }
            set
            {
                if (EqualityComparer<T>.Default.Equals(m_value, value)) return;
                m_value = value;
                m_valueChanged = true;
            }
        }

        /// <summary>
        /// only valid in one frame.
        /// </summary>
        public bool ValueChanged
        {
            get { return m_valueChanged; }
        }

        #region IState Members

        public void ResetAccumulatedState()
        {
            m_valueChanged = false;
        }

        public object Obj
        {
            get;
            set;
        }

        #endregion
    }
}
