using Jallador.SceneGraph;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jallador.State
{
    /// <summary>
    /// A BaseBinder connects an editor control with IStates.
    /// - SetValue() reads the states and writes their common value to the control
    /// - the binder observes the generations of the states
    ///   and sets the binders control value with TransferStateOut()
    /// </summary>
    public abstract partial class BaseWinFormsBinder<T> : IBinderWithTransferStateOut, IBinderWithConnect
    {
        protected object m_target;
        protected Type m_type;
        protected Action<IState, T> m_setter;
        protected Func<IState, T> m_getter;
        protected List<IState> m_states;
        protected List<int> m_generations;
        protected FieldSpec m_spec;
        protected bool m_connected = false;
        protected bool m_isUndefined = false;
        protected bool m_internalEdit = false;
        
        public BaseWinFormsBinder()
        {
        }


        public BaseWinFormsBinder(IEnumerable<IState> states, ISpec spec, object target)
        {
            Init(states, spec, target);
        }

        public abstract void Init(object target, out Func<IState, T> getter, out Action<IState, T> setter);

        /// <summary>
        /// Read states and write their value to the control (undefined if the states differ).
        /// </summary>
        public void SetValue()
        {
            // Requires at least one state, because First throws on an empty list before the count
            // check below runs.
            var first = m_getter(m_states.First());
            // The flag is saved and restored rather than cleared. A call from ReplaceStates, which
            // already set it, then leaves it set until ReplaceStates clears it.
            var reset = m_internalEdit;
            m_internalEdit = true;

            // Values are compared with Equals against the first state. The control shows that
            // value only when every state agrees.
            if (m_states.Count > 0 && !m_states.All(s => m_getter(s).Equals(first)))
            {
                SetControlValue(UndefinedValue, true);
                m_isUndefined = true;
            }
            else
            {
                SetControlValue(first, false);
                m_isUndefined = false;
            }

            m_internalEdit = reset;
            // Generations are recorded after the write, so TransferStateOut does nothing until
            // some state changes again.
            m_generations = m_states.AllGenerations().ToList();
        }

        public abstract void SetControlValue(T val, bool isUndefined);

        public abstract T ControlValue { get; }

        public event EventHandler Changed;

        /// <summary>
        /// Read states and look if the binder should write the values to the control
        /// </summary>
        public void TransferStateOut()
        {
            //a state has been changed when the state contents have different generation numbers
            if (m_states.AllGenerationsEqual(m_generations))
                return;

            SetValue();
        }

        /// <summary>
        /// initialize with binder with states and a control
        /// </summary>
        public void Init(IEnumerable<IState> states, ISpec spec, object target)
        {
            // The target must be set before ReplaceStates, because the derived Init reads it
            // there.
            m_target = target;
            ReplaceStates(states, spec);
            // Connecting comes after the first SetValue, so writing the initial value to the
            // control happens before any handler is attached.
            Connect();
        }

        /// <summary>
        /// Allows exchanging the states that are attached to the binder
        /// </summary>
        /// <param name="states"></param>
        /// <param name="spec"></param>
        public void ReplaceStates(IEnumerable<IState> states, ISpec spec)
        {
            m_internalEdit = true;
            // The type comes from the first state only. It must be set before Init below, which
            // picks the getter and setter by it, so every state has to suit them.
            m_type = states.First().GetType();
            m_states = states.ToList();
            // This is null when the spec is not a FieldSpec.
            m_spec = spec as FieldSpec;
            Init(m_target, out m_getter, out m_setter);
            SetValue();
            m_internalEdit = false;
        }

        public IEnumerable<IState> States
        {
            get { return m_states; }
        }

        public bool IsConnected
        {
            get { return m_connected; }
        }

        public abstract void Connect();

        public abstract void Disconnect();

        public abstract bool HasUndefinedState { get; }

        public abstract T UndefinedValue { get; }

    }
}
