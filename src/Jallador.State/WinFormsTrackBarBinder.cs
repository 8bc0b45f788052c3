/*
 * Binds numeric or boolean states to a WinForms TrackBar, which holds only integers, by scaling
 * with a power of ten taken from the spec. Init sets range and tick spacing, then picks a getter
 * and setter from two static tables keyed by state type; the chosen lambdas capture the scale
 * factor, so reads multiply by it and writes divide by it. Connect subscribes to ValueChanged,
 * whose handler passes user edits to the base binder through ControlValueChanged. RegisterState
 * adds or replaces table entries for all binder instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using Jallador.Math;
using Jallador.SceneGraph;

namespace Jallador.State
{
    public class WinFormsTrackBarBinder : BaseWinFormsBinder<int>
    {
        private TrackBar m_trackBar;
        /// <summary>
        /// Power of ten that turns spec values into trackbar integers; it is set by Init and stays
        /// 1 until then.
        /// </summary>
        private int m_scaleFactor = 1;

        /// <summary>
        /// Setters convert a trackbar integer back to the state type by dividing by the scale.
        /// Convert rounds to the nearest integer for integral targets and throws OverflowException
        /// when the result is out of range. Example: trackbar 25 with scale 100 gives 0.25 for a
        /// double state.
        /// </summary>
        private static readonly Dictionary<Type, Action<IState, int, double>> s_setters = new Dictionary<Type, Action<IState, int, double>>
        {
            [typeof(ValueState<int>)] = (s, val, scale) => ((ValueState<int>)s).Value = val,
            [typeof(ValueState<sbyte>)] = (s, val, scale) => ((ValueState<sbyte>)s).Value = Convert.ToSByte(val / scale),
            [typeof(ValueState<short>)] = (s, val, scale) => ((ValueState<short>)s).Value = Convert.ToInt16(val / scale),
            [typeof(ValueState<long>)] = (s, val, scale) => ((ValueState<long>)s).Value = Convert.ToInt64(val / scale),
            [typeof(ValueState<byte>)] = (s, val, scale) => ((ValueState<byte>)s).Value = Convert.ToByte(val / scale),
            [typeof(ValueState<ushort>)] = (s, val, scale) => ((ValueState<ushort>)s).Value = Convert.ToUInt16(val / scale),
            [typeof(ValueState<uint>)] = (s, val, scale) => ((ValueState<uint>)s).Value = Convert.ToUInt32(val / scale),
            [typeof(ValueState<ulong>)] = (s, val, scale) => ((ValueState<ulong>)s).Value = Convert.ToUInt64(val / scale),
            [typeof(ValueState<float>)] = (s, val, scale) => ((ValueState<float>)s).Value = Convert.ToSingle(val / scale),
            [typeof(ValueState<double>)] = (s, val, scale) => ((ValueState<double>)s).Value = Convert.ToDouble(val / scale),
            [typeof(ValueState<decimal>)] = (s, val, scale) => ((ValueState<decimal>)s).Value = Convert.ToDecimal(val / scale),
            [typeof(ValueState<bool>)] = (s, val, scale) => ((ValueState<bool>)s).Value = Convert.ToBoolean(val),
        };

        /// <summary>
        /// Getters multiply the state value by the scale and round to int. Example: 0.25 with scale
        /// 100 gives 25. Convert.ToInt32 throws OverflowException for results outside int range.
        /// </summary>
        private static readonly Dictionary<Type, Func<IState, double, int>> s_getters = new Dictionary<Type, Func<IState, double, int>>
        {
            [typeof(ValueState<int>)] = (s, scale) => ((ValueState<int>)s).Value,
            [typeof(ValueState<sbyte>)] = (s, scale) => Convert.ToInt32(((ValueState<sbyte>)s).Value * scale),
            [typeof(ValueState<short>)] = (s, scale) => Convert.ToInt32(((ValueState<short>)s).Value * scale),
            [typeof(ValueState<long>)] = (s, scale) => Convert.ToInt32(((ValueState<long>)s).Value * scale),
            [typeof(ValueState<byte>)] = (s, scale) => Convert.ToInt32(((ValueState<byte>)s).Value * scale),
            [typeof(ValueState<ushort>)] = (s, scale) => Convert.ToInt32(((ValueState<ushort>)s).Value * scale),
            [typeof(ValueState<uint>)] = (s, scale) => Convert.ToInt32(((ValueState<uint>)s).Value * scale),
            [typeof(ValueState<ulong>)] = (s, scale) => Convert.ToInt32(((ValueState<ulong>)s).Value * scale),
            [typeof(ValueState<float>)] = (s, scale) => Convert.ToInt32(((ValueState<float>)s).Value * scale),
            [typeof(ValueState<double>)] = (s, scale) => Convert.ToInt32(((ValueState<double>)s).Value * scale),
            [typeof(ValueState<decimal>)] = (s, scale) => Convert.ToInt32((double)((ValueState<decimal>)s).Value * scale),
            [typeof(ValueState<bool>)] = (s, scale) => Convert.ToInt32(((ValueState<bool>)s).Value),
        };

        public WinFormsTrackBarBinder() { }

        public WinFormsTrackBarBinder(IEnumerable<IState> states, ISpec spec, object target)
            : base(states, spec, target) { }

        public override void Init(object target, out Func<IState, int> getter, out Action<IState, int> setter)
        {
            m_trackBar = (TrackBar)target;
            // calculate scale factor
            var digitsList = new double[] { m_spec.Minimum, m_spec.Maximum, m_spec.Step };
            var maxDecimalDigits = digitsList.Max(x => Fun.DigitCountOfFractionalPart(x));
            // Example: if the largest fractional digit count among Minimum, Maximum and Step is 2,
            // the scale is 100, so a spec of 0 to 1 step 0.25 becomes a trackbar of 0 to 100 with
            // ticks every 25.
            m_scaleFactor = (int)Fun.Pow(10.0, maxDecimalDigits);

            m_trackBar.Minimum = (int)(m_spec.Minimum * m_scaleFactor);
            m_trackBar.Maximum = (int)(m_spec.Maximum * m_scaleFactor);
            // for SnapToTicks
            if (m_spec.ContainsKey("Step"))
            {
                m_trackBar.TickFrequency = (int)(m_spec.Step * m_scaleFactor);
            }
            else
            {
                // Without a Step, ticks split the scaled range into about ten parts, rounded up.
                // Example: range 0 to 95 gives ceil(9.5) = 10.
                m_trackBar.TickFrequency = (int)Fun.Ceiling((m_trackBar.Maximum - m_trackBar.Minimum) / 10.0);
            }

            m_trackBar.TickStyle = TickStyle.BottomRight;

            Func<IState, double, int> getterWithScale;
            Action<IState, int, double> setterWithScale;
            // m_type must already be registered in both tables, through the defaults or
            // RegisterState, or Init throws ArgumentException.
            if (!s_getters.TryGetValue(m_type, out getterWithScale)) throw new ArgumentException("binder can not handle this type");
            if (!s_setters.TryGetValue(m_type, out setterWithScale)) throw new ArgumentException("binder can not handle this type");

            // The lambdas read m_scaleFactor when called, not when created, so they use whatever
            // value the field holds at that time.
            setter = (state, value) => setterWithScale.Invoke(state, value, m_scaleFactor);
            getter = state => getterWithScale.Invoke(state, m_scaleFactor);
        }

        public override bool HasUndefinedState { get { return false; } }

        public override int UndefinedValue { get { return 0; } }

        public override void SetControlValue(int val, bool isUndefined)
        {
            if (isUndefined)
            {
                m_trackBar.ForeColor = Color.Gray;
            }
            else
            {
                m_trackBar.ForeColor = Color.Black;
            }
            // TrackBar.Value throws ArgumentOutOfRangeException when val lies outside the Minimum
            // and Maximum set in Init.
            m_trackBar.Value = val;
        }

        public override int ControlValue
        {
            get { return m_trackBar.Value; }
        }

        public override void Connect()
        {
            // The flag keeps repeated Connect calls from attaching the handler twice, which would
            // report each change twice.
            if (!m_connected)
            {
                m_trackBar.ValueChanged += OnValueChanged;
                m_connected = true;
            }
        }

        public override void Disconnect()
        {
            if (m_connected)
            {
                m_trackBar.ValueChanged -= OnValueChanged;
                m_connected = false;
            }
        }

        private void OnValueChanged(object sender, EventArgs e)
        {
            // Returns early while m_internalEdit is set, so only changes made outside that flag
            // reach ControlValueChanged.
            if (m_internalEdit) return;
            ControlValueChanged();
        }

        /// <summary>
        /// The tables are static, so a registration affects every trackbar binder and must happen
        /// before Init runs for that state type. An existing entry for the type is overwritten.
        /// </summary>
        public static void RegisterState(Type stateType, Func<IState, double, int> getter, Action<IState, int, double> setter)
        {
            s_setters[stateType] = setter;
            s_getters[stateType] = getter;
        }
    }
}
