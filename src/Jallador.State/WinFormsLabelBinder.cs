#region Using Directives

using Jallador.Algodat;
using Jallador.Math;
using Jallador.SceneGraph;
using Jallador.Runtime;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Keys = System.Windows.Forms.Keys;

#endregion

namespace Jallador.State
{
    /// <summary>
    /// Binder class for a WinForms Label control.
    /// Needs a shared state type as input and establishes the link between the
    /// given control and the state model.
    /// </summary>
    public class WinFormsLabelBinder : BaseWinFormsBinder<string>
    {
        private Label m_label;

        #region Constructor

        /// <summary>
        /// Creates an uninitialized instance of WinFormsLabelBinder.
        /// </summary>
        public WinFormsLabelBinder()
        {
        }

        /// <summary>
        /// Creates and initializes an instance of WinFormsLabelBinder.
        /// </summary>
        public WinFormsLabelBinder(IEnumerable<IState> states, ISpec spec, object target)
            : base(states, spec, target)
        {

        }

        #endregion

        #region Initialisation

        /// <summary>
        /// Initialize the binder using control "target" and store getter and setter for the shared state type.
        /// </summary>
        public override void Init
            (
            object target,
            out Func<IState, string> getter,
            out Action<IState, string> setter
            )
        {
            // Binds a Label to a state for display only. Any state type found in s_getters can be
            // shown.
            m_label = (Label)target;

            // Determine state type and configure binder accordingly.
            if (!s_getters.TryGetValue(m_type, out getter))
                throw new System.ArgumentException("binder can not handle this type");
            // The setter does nothing, so a label never writes back into the states.
            setter = (state, val) => { };
        }

        /// <summary>
        /// Returns true if the state type has an undefined value, e.g. because some shared states disagree.
        /// </summary>
        public override bool HasUndefinedState
        {
            get { return true; }
        }

        /// <summary>
        /// Returns a string representation of an undefined value.
        /// </summary>
        public override string UndefinedValue
        {
            get { return "<multiple>"; }
        }

        #endregion

        #region Control Implementation

        /// <summary>
        /// Gray text marks an undefined value. The color is set before the null check, so a null
        /// val still updates it.
        /// </summary>
        public override void SetControlValue(string val, bool isUndefined)
        {
            // Set font color (black or gray) to indicate undefined value state.
            if (isUndefined)
            {
                m_label.ForeColor = Color.Gray;
            }
            else
            {
                m_label.ForeColor = Color.Black;
            }

            // A null value shows as an empty label.
            if (val == null)
            {
                m_label.Text = string.Empty;
                return;
            }

            m_label.Text = val;
        }

        public override string ControlValue
        {
            get
            {
                return m_label.Text;
            }
        }

        /// <summary>
        /// Connect and Disconnect do nothing, so no label event ever reaches the states.
        /// </summary>
        public override void Connect()
        {
        }

        public override void Disconnect()
        {
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                ControlValueChanged();
            }
        }

        private void OnLostFocus(object sender, EventArgs e)
        {
            ControlValueChanged();
        }

        #endregion

        #region State dictionaries

        /// <summary>
        /// Numbers are formatted with Convert.ToString under the current culture. For example, 1.5
        /// shows as "1,5" where the culture uses a comma, and bool shows as "True" or "False".
        /// Lookups match the exact Type key.
        /// </summary>
        private static Dictionary<Type, Func<IState, string>> s_getters
            = new Dictionary<Type, Func<IState, string>>()
        {
            {typeof(StringState),      s => ((StringState)s).Value},
            { typeof(ValueState<sbyte>),     s => Convert.ToString(((ValueState<sbyte>)s).Value)},
            { typeof(ValueState<short>),     s => Convert.ToString(((ValueState<short>)s).Value)},
            { typeof(ValueState<int>),       s => Convert.ToString(((ValueState<int>)s).Value)},
            { typeof(ValueState<long>),      s => Convert.ToString(((ValueState<long>)s).Value)},
            { typeof(ValueState<byte>),      s => Convert.ToString(((ValueState<byte>)s).Value)},
            { typeof(ValueState<ushort>),    s => Convert.ToString(((ValueState<ushort>)s).Value)},
            { typeof(ValueState<uint>),      s => Convert.ToString(((ValueState<uint>)s).Value)},
            { typeof(ValueState<ulong>),     s => Convert.ToString(((ValueState<ulong>)s).Value)},
            { typeof(ValueState<float>),     s => Convert.ToString(((ValueState<float>)s).Value)},
            { typeof(ValueState<double>),    s => Convert.ToString(((ValueState<double>)s).Value)},
            { typeof(ValueState<decimal>),   s => Convert.ToString(((ValueState<decimal>)s).Value)},
            { typeof(ValueState<bool>),      s => Convert.ToString(((ValueState<bool>)s).Value)},
            { typeof(ValueState<char>),      s => Convert.ToString(((ValueState<char>)s).Value)},
            { typeof(ValueState<Fraction>),  s => ((ValueState<Fraction>)s).Value.ToString()},
            { typeof(ValueState<V2i>),       s => ((ValueState<V2i>)s).Value.ToString()},
            { typeof(ValueState<V2d>),       s => ((ValueState<V2d>)s).Value.ToString()},
            { typeof(ValueState<V3d>),       s => ((ValueState<V3d>)s).Value.ToString()},
            {typeof(ValueState<C4b>),        s => ((ValueState<C4b>)s).Value.ToString()},
            { typeof(ValueState<M33d>),        s => ((ValueState<M33d>)s).Value.ToString()}
        };

        /// <summary>
        /// Only a getter is registered, because the setter is always the empty one from Init.
        /// Registering a type that is already present replaces its getter.
        /// </summary>
        public static void RegisterState(Type stateType, Func<IState, string> func)
        {
            s_getters[stateType] = func;
        }

        #endregion
    }
}
