using System;
using System.Linq;

namespace Jallador.State
{
    public abstract partial class BaseWinFormsBinder<T>
    {
        /// <summary>
        /// Writes the value of the control into every state and raises Changed; a control still showing
        /// the undefined value of differing states writes nothing, if the binder has an undefined state.
        /// </summary>
        protected void ControlValueChanged()
        {
            var value = ControlValue;
            // While the control still shows the undefined value of differing states, nothing is
            // written, so the states keep their separate values.
            if (HasUndefinedState && m_isUndefined && Equals(value, UndefinedValue)) return;

            foreach (var state in m_states) m_setter(state, value);
            // The generations are recorded after the setters run, so they already include the
            // changes made by this write.
            m_generations = m_states.AllGenerations().ToList();
            m_isUndefined = false;

            var handler = Changed;
            if (handler != null) handler(this, EventArgs.Empty);
        }
    }
}
