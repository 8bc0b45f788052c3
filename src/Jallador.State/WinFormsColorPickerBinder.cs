/*
 * Binds C4b color states to a ColorPickerControl. Getter and setter are picked from static tables
 * keyed by the first state's runtime type. These tables are prefilled for ValueState<C4b> and can
 * be extended through RegisterState; unknown types make Init throw ArgumentException. When the
 * states hold different colors, the control shows the undefined value, black.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Jallador.Math;
using Jallador.SceneGraph;

namespace Jallador.State
{
    public class WinFormsColorPickerBinder : BaseWinFormsBinder<C4b>
    {
        private ColorPickerControl m_colorControl;

        public WinFormsColorPickerBinder()
        {
        }


        public WinFormsColorPickerBinder(IEnumerable<IState> states, ISpec spec, object target)
            : base(states, spec, target)
        {
        }

        public override void Init(object target, out Func<IState, C4b> getter, out Action<IState, C4b> setter)
        {
            m_colorControl = (ColorPickerControl)target;

            if (!s_getters.TryGetValue(m_type, out getter))
                throw new ArgumentException("binder can not handle this type");

            if (!s_setters.TryGetValue(m_type, out setter))
                throw new ArgumentException("binder can not handle this type");
        }

        public override bool HasUndefinedState
        {
            get { return true; }
        }

        public override C4b UndefinedValue
        {
            get { return C4b.Black; } 
        }


        public override void SetControlValue(C4b val, bool isUndefined)
        {
            // isUndefined overrides val, so a mixed selection always ends at black. A selection
            // that is uniformly black therefore looks the same as a mixed one.
            m_colorControl.Color = isUndefined ? UndefinedValue : val;
        }

        public override C4b ControlValue
        {
            get { return m_colorControl.Color; }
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
            // The m_connected flag keeps a repeated Connect, such as the one Init runs, from
            // adding the handler twice.
            if (!m_connected)
            {
                m_colorControl.ColorChanged += OnColorChanged;
                m_connected = true;
            }
        }

        public override void Disconnect()
        {
            if (m_connected)
            {
                m_colorControl.ColorChanged -= OnColorChanged;
                m_connected = false;
            }
        }

        private void OnColorChanged(object sender, EventArgs e)
        {
            ControlValueChanged();
        }

        /// <summary>
        /// Overwrites any delegates already registered for the same state type. The tables are
        /// shared by all instances of this binder.
        /// </summary>
        public static void RegisterState(Type stateType, Func<IState, C4b> getter, Action<IState, C4b> setter)
        {
            s_getters[stateType] = getter;
            s_setters[stateType] = setter;
        }

        private static Dictionary<Type, Action<IState, C4b>> s_setters = new Dictionary<Type, Action<IState, C4b>>(){
            {typeof(ValueState<C4b>), (s, val) => ((ValueState<C4b>)s).Value = val}
        };

        private static Dictionary<Type, Func<IState, C4b>> s_getters = new Dictionary<Type, Func<IState, C4b>>(){
            {typeof(ValueState<C4b>), (s) => ((ValueState<C4b>)s).Value}
        };
    }
}
