/*
 * Binds bool states to a CheckBox. Getter and setter come from static tables keyed by the runtime
 * type of the first state. These tables hold ValueState<bool> by default and can be extended with
 * RegisterState; any other type makes Init throw ArgumentException. States that disagree are shown
 * as CheckState.Indeterminate.
 */
using Jallador.SceneGraph;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Jallador.State
{
    public class WinFormsCheckBoxBinder : BaseWinFormsBinder<bool>
    {
        private CheckBox m_checkBox;

        public WinFormsCheckBoxBinder()
        {
        }


        public WinFormsCheckBoxBinder(IEnumerable<IState> states, ISpec spec, object target)
            : base(states, spec, target)
        {
        }
        
        public override void Init(object target, out Func<IState, bool> getter, out Action<IState, bool> setter)
        {
            m_checkBox = (CheckBox)target;


            if (!s_getters.TryGetValue(m_type, out getter)) 
                throw new ArgumentException("binder can not handle this type");

            if (!s_setters.TryGetValue(m_type, out setter))
                throw new ArgumentException("binder can not handle this type");
        }

        public override bool HasUndefinedState
        {
            get { return false; }
        }

        public override bool UndefinedValue
        {
            get { return false; }
        }


        public override void SetControlValue(bool val, bool isUndefined)
        {
            if (isUndefined)
            {
                // Setting Indeterminate raises CheckStateChanged. Because SetValue has
                // m_internalEdit set at this point, OnCheckedChanged ignores the event and nothing
                // is written back.
                m_checkBox.CheckState = CheckState.Indeterminate;
                return;
            }

            // Assigning Checked also leaves Indeterminate; for example, a box showing a mixed
            // selection becomes Unchecked when val is false.
            m_checkBox.Checked = val; 
        }

        public override bool ControlValue
        {
            get { return m_checkBox.Checked; }
        }

        /// <summary>
        /// "connect" binders to the control. changes of the control will be transfered into the states
        /// 
        /// by default the binder is connected on creation.
        /// a disconnect must be done manually before removing the control, or
        /// register the control to a Connections instance.
        /// 
        /// </summary>
        public override void Connect()
        {
            if (!m_connected)
            {
                // CheckStateChanged also fires when the box moves between Checked and
                // Indeterminate, a change during which Checked stays true.
                m_checkBox.CheckStateChanged += OnCheckedChanged;
                m_connected = true;
            }
        }

        public override void Disconnect()
        {
            if (m_connected)
            {
                m_checkBox.CheckStateChanged -= OnCheckedChanged;
                m_connected = false;
            }
        }

        private void OnCheckedChanged(object sender, EventArgs e)
        {
            // Suppresses the echo of the binder's own writes made through SetControlValue.
            if (m_internalEdit)
                return;

            ControlValueChanged();
        }

        /// <summary>
        /// A later registration for the same type overwrites both delegates. The tables are static,
        /// so a registration affects every checkbox binder whose Init runs afterwards.
        /// </summary>
        public static void RegisterState(Type stateType, Func<IState, bool> getter, Action<IState, bool> setter)
        {
            s_getters[stateType] = getter;
            s_setters[stateType] = setter;
        }

        private static Dictionary<Type, Action<IState, bool>> s_setters = new Dictionary<Type, Action<IState, bool>>(){
            {typeof(ValueState<bool>), (s, val) => ((ValueState<bool>)s).Value = val}
        };

        private static Dictionary<Type, Func<IState, bool>> s_getters = new Dictionary<Type, Func<IState, bool>>(){
            {typeof(ValueState<bool>), (s) => ((ValueState<bool>)s).Value}
        };
    }
}
