/*
 * Binds a NumericUpDown control to one or more states by converting each state's value to and from
 * decimal. Init casts the target, sets the range, increment and decimal places from m_spec, then
 * takes a getter and a setter from two static tables keyed by the exact state type in m_type.
 * Connect hooks ValueChanged, which forwards to ControlValueChanged unless m_internalEdit is set.
 * SetControlValue writes a value back and greys the text when it is undefined. The tables are
 * shared by all instances, and RegisterState can add or replace entries in them.
 */
#region Imports

using System;
using System.Collections.Generic;
using Jallador.Base;
using Jallador.Math;
using System.Windows.Forms;
using Jallador.SceneGraph;
using System.Drawing;

#endregion

namespace Jallador.State
{
    public class WinFormsNumericUpDownBinder : BaseWinFormsBinder<decimal>
    {
        /// <summary>
        /// Assigned only in Init, so SetControlValue, ControlValue and Connect need Init to have
        /// run first.
        /// </summary>
        private NumericUpDown m_numericUpDown;

        #region Construction

        public WinFormsNumericUpDownBinder()
        {
        }

        public WinFormsNumericUpDownBinder(IEnumerable<IState> states, ISpec spec, object target)
            : base(states, spec, target)
        {
        }

        #endregion

        public override void Init(object target, out Func<IState, decimal> getter, out Action<IState, decimal> setter)
        {
            m_numericUpDown = (NumericUpDown)target;
            // A NaN bound in the spec means no bound, and int's range stands in for it: a NaN
            // Minimum gives -2147483648.
            m_numericUpDown.Minimum = double.IsNaN(m_spec.Minimum) ? int.MinValue : (decimal)m_spec.Minimum;
            m_numericUpDown.Maximum = double.IsNaN(m_spec.Maximum) ? int.MaxValue : (decimal)m_spec.Maximum;
            m_numericUpDown.Increment = (decimal)m_spec.Step;

            // Only the floating-point state types show fractional digits; integral and bool states
            // get 0 places. The comparison is by exact type, so a type derived from these counts
            // as integral.
            if (m_type == typeof(ValueState<float>) || m_type == typeof(ValueState<double>) || m_type == typeof(ValueState<decimal>))
            {
                m_numericUpDown.DecimalPlaces = m_spec.DecimalPlaces;
            }
            else
            {
                m_numericUpDown.DecimalPlaces = 0;
            }

            // Both lookups use the exact m_type, and a type missing from either table ends Init
            // with ArgumentException.
            if (!s_getters.TryGetValue(m_type, out getter))
            {
                throw new ArgumentException("binder can not handle this type");
            }

            if (!s_setters.TryGetValue(m_type, out setter))
            {
                throw new ArgumentException("binder can not handle this type");
            }

        }

        #region IStateBinder Members

        /// <summary>
        /// This control has no way to show a mixed value, so 0 is the value reported as undefined.
        /// </summary>
        public override bool HasUndefinedState { get { return false; } }
        public override decimal UndefinedValue { get { return 0; } }

        public override void SetControlValue(decimal val, bool isUndefined)
        {
            if (isUndefined)
            {
                m_numericUpDown.ForeColor = Color.Gray;
            }
            else
            {
                m_numericUpDown.ForeColor = Color.Black;
            }

            // NumericUpDown rejects a Value outside Minimum..Maximum with
            // ArgumentOutOfRangeException, so val must lie within the range set in Init.
            m_numericUpDown.Value = val;
        }

        #region events

        public override decimal ControlValue { get { return m_numericUpDown.Value; } }

        /// <summary>
        /// m_connected keeps a second Connect from subscribing twice, and Disconnect clears it so
        /// the handler can be hooked again later.
        /// </summary>
        public override void Connect()
        {
            if (!m_connected)
            {
                m_numericUpDown.ValueChanged += OnValueChanged;

                m_connected = true;
            }
        }

        public override void Disconnect()
        {
            if (m_connected)
            {
                m_numericUpDown.ValueChanged -= OnValueChanged;

                m_connected = false;
            }
        }

        private void OnValueChanged(object sender, EventArgs e)
        {
            // While m_internalEdit is true, value changes are dropped and not passed to
            // ControlValueChanged.
            if (m_internalEdit) { return; }

            ControlValueChanged();
        }
        #endregion
        #endregion

        #region Static Members

        /// <summary>
        /// Overwrites any existing entry for stateType in both tables. Because the tables are
        /// static, this affects every binder whose Init runs afterwards.
        /// </summary>
        public static void RegisterState(Type stateType, Func<IState, decimal> getter, Action<IState, decimal> setter)
        {
            s_getters[stateType] = getter;
            s_setters[stateType] = setter;
        }

        /// <summary>
        /// Converting from decimal rounds integral targets to the nearest even value (2.5 becomes
        /// 2, 3.5 becomes 4) and throws OverflowException outside the target's range. A bool
        /// becomes true for any nonzero value.
        /// </summary>
        static Dictionary<Type, Action<IState, decimal>> s_setters = new Dictionary<Type, Action<IState, decimal>>()
        {
            { typeof(ValueState<decimal>), (s, val) => ((ValueState<decimal>)s).Value = val },
            { typeof(ValueState<sbyte>), (s, val) => ((ValueState<sbyte>)s).Value = Convert.ToSByte(val) },
            { typeof(ValueState<short>), (s, val) => ((ValueState<short>)s).Value = Convert.ToInt16(val) },
            { typeof(ValueState<int>), (s, val) => ((ValueState<int>)s).Value = Convert.ToInt32(val) },
            { typeof(ValueState<long>), (s, val) => ((ValueState<long>)s).Value = Convert.ToInt64(val) },
                                    
            { typeof(ValueState<byte>), (s, val) => ((ValueState<byte>)s).Value = Convert.ToByte(val) },
            { typeof(ValueState<ushort>), (s, val) => ((ValueState<ushort>)s).Value = Convert.ToUInt16(val) },
            { typeof(ValueState<uint>), (s, val) => ((ValueState<uint>)s).Value = Convert.ToUInt32(val) },
            { typeof(ValueState<ulong>), (s, val) => ((ValueState<ulong>)s).Value = Convert.ToUInt64(val) },
                                    
            { typeof(ValueState<float>), (s, val) => ((ValueState<float>)s).Value = Convert.ToSingle(val) },
            { typeof(ValueState<double>), (s, val) => ((ValueState<double>)s).Value = Convert.ToDouble(val) },
            { typeof(ValueState<bool>), (s, val) => ((ValueState<bool>)s).Value = Convert.ToBoolean(val) }
		};

        /// <summary>
        /// Reads each state's value as decimal for display. A bool reads as 1 or 0, and the
        /// conversion from float or double throws OverflowException for values beyond decimal's
        /// range.
        /// </summary>
        static Dictionary<Type, Func<IState, decimal>> s_getters = new Dictionary<Type, Func<IState, decimal>>()
        {
            { typeof(ValueState<decimal>), s => ((ValueState<decimal>)s).Value },
            { typeof(ValueState<sbyte>), s => Convert.ToDecimal(((ValueState<sbyte>)s).Value) },
            { typeof(ValueState<short>), s => Convert.ToDecimal(((ValueState<short>)s).Value) },
            { typeof(ValueState<int>), s => Convert.ToDecimal(((ValueState<int>)s).Value) },
            { typeof(ValueState<long>), s => Convert.ToDecimal(((ValueState<long>)s).Value) },
                 
            { typeof(ValueState<byte>), s => Convert.ToDecimal(((ValueState<byte>)s).Value) },
            { typeof(ValueState<ushort>), s => Convert.ToDecimal(((ValueState<ushort>)s).Value) },
            { typeof(ValueState<uint>), s => Convert.ToDecimal(((ValueState<uint>)s).Value) },
            { typeof(ValueState<ulong>), s => Convert.ToDecimal(((ValueState<ulong>)s).Value) },
                 
            { typeof(ValueState<float>), s => Convert.ToDecimal(((ValueState<float>)s).Value) },
            { typeof(ValueState<double>), s => Convert.ToDecimal(((ValueState<double>)s).Value) },
            { typeof(ValueState<bool>), s => Convert.ToDecimal(((ValueState<bool>)s).Value) },

            { typeof(ValueState<char>), s => Convert.ToDecimal(((ValueState<char>)s).Value) }
		};

        #endregion
    }
}
