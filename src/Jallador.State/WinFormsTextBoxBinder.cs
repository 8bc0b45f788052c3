/*
 * Binds a TextBox to one or more states by turning each state's value into text and parsing text
 * back into a value. Init casts the target and takes a getter and a setter from two static tables
 * keyed by the exact state type in m_type, throwing if either has no entry. Edits are committed
 * only when the user presses Return or the box loses focus; both paths call ControlValueChanged.
 * SetControlValue writes the text back, greys it when the value is undefined, and shows null as an
 * empty box. RegisterState can add or replace entries in the tables, which are shared by every
 * instance.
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
    public class WinFormsTextBoxBinder : BaseWinFormsBinder<string>
    {
        /// <summary>
        /// Assigned only in Init; every other member that touches the control needs Init to have
        /// run first.
        /// </summary>
        private TextBox m_textBox;

        #region Construction

        public WinFormsTextBoxBinder()
        { 
        }

        public WinFormsTextBoxBinder(IEnumerable<IState> states, ISpec spec, object target)
            : base(states, spec, target)
        {
        }

        #endregion

        public override void Init(object target, out Func<IState, string> getter, out Action<IState, string> setter)
        {
            m_textBox = (TextBox)target;

            // The lookup uses the exact m_type, so a state type derived from a listed one is not
            // found and causes an ArgumentException.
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
        /// Unlike the numeric binder, this control can display a mixed value; UndefinedValue
        /// supplies the text for it.
        /// </summary>
        public override bool HasUndefinedState { get { return true; } }
        
        public override string UndefinedValue
        {
            get { return "<multiple>"; }
        }

        /// <summary>
        /// The colour is set before the null check, so a null undefined value still leaves an empty
        /// box in grey.
        /// </summary>
        public override void SetControlValue(string val, bool isUndefined)
        {
            if (isUndefined)
            {
                m_textBox.ForeColor = Color.Gray;
            }
            else
            {
                m_textBox.ForeColor = Color.Black;
            }

            // Null, for example from a StringState getter that returns null, shows as an empty box
            // rather than reaching Text.
            if (val == null)
            {
                m_textBox.Text = String.Empty;
                return;
            }

             m_textBox.Text = val;

        }

        #region events

        public override string ControlValue
        {
            get { return m_textBox.Text; }
        } 


        /// <summary>
        /// Assigning Text in SetControlValue raises neither LostFocus nor KeyDown, so unlike the
        /// numeric binder these handlers have no m_internalEdit check. m_connected keeps a repeated
        /// Connect from subscribing twice.
        /// </summary>
        public override void Connect()
        {
            if (!m_connected)
            {
                m_textBox.LostFocus += OnLostFocus;
                m_textBox.KeyDown += OnKeyDown;

                m_connected = true;
            }
        }

        public override void Disconnect()
        {
            if (m_connected)
            {
                m_textBox.LostFocus -= OnLostFocus;
                m_textBox.KeyDown -= OnKeyDown;

                m_connected = false;
            }
        }

        /// <summary>
        /// Only Return commits; any other key just edits the text. Pressing Return and then leaving
        /// the box calls ControlValueChanged twice with the same text.
        /// </summary>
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
        #endregion

        #region Static Members

        public static void RegisterState(Type stateType, Func<IState, string> getter, Action<IState, string> setter)
        {
            s_getters[stateType] = getter;
            s_setters[stateType] = setter;
        }

        /// <summary>
        /// Parses committed text into each state type. Null or empty text gives that type's zero or
        /// default value. Otherwise the Convert methods parse using the current culture: for an int
        /// state, "42" gives 42, "" gives 0, "4.2" throws FormatException and "99999999999" throws
        /// OverflowException. A bool accepts "True" or "False" in any letter case, and a char needs
        /// exactly one character. The math types go through their own Parse methods.
        /// </summary>
        static Dictionary<Type, Action<IState, string>> s_setters = new Dictionary<Type, Action<IState, string>>()
        {
            { typeof(StringState), (s, val) => ((StringState)s).Value = val },
            { typeof(ValueState<sbyte>), (s, val) => ((ValueState<sbyte>)s).Value = string.IsNullOrEmpty(val) ? (sbyte)0 : Convert.ToSByte(val) },
            { typeof(ValueState<short>), (s, val) => ((ValueState<short>)s).Value = string.IsNullOrEmpty(val) ? (short)0 : Convert.ToInt16(val) },
            { typeof(ValueState<int>), (s, val) => ((ValueState<int>)s).Value = string.IsNullOrEmpty(val) ? 0 : Convert.ToInt32(val) },
            { typeof(ValueState<long>), (s, val) => ((ValueState<long>)s).Value = string.IsNullOrEmpty(val) ? (long)0 : Convert.ToInt64(val) },

            { typeof(ValueState<byte>), (s, val) => ((ValueState<byte>)s).Value = string.IsNullOrEmpty(val) ? (byte)0 : Convert.ToByte(val) },
            { typeof(ValueState<ushort>), (s, val) => ((ValueState<ushort>)s).Value = string.IsNullOrEmpty(val) ? (ushort)0 : Convert.ToUInt16(val) },
            { typeof(ValueState<uint>), (s, val) => ((ValueState<uint>)s).Value = string.IsNullOrEmpty(val) ? (uint)0 : Convert.ToUInt32(val) },
            { typeof(ValueState<ulong>), (s, val) => ((ValueState<ulong>)s).Value = string.IsNullOrEmpty(val) ? (ulong)0 : Convert.ToUInt64(val) },
            
            { typeof(ValueState<float>), (s, val) => ((ValueState<float>)s).Value = string.IsNullOrEmpty(val) ? (float)0 : Convert.ToSingle(val) },
            { typeof(ValueState<double>), (s, val) => ((ValueState<double>)s).Value = string.IsNullOrEmpty(val) ? (double)0 : Convert.ToDouble(val) },
            { typeof(ValueState<decimal>), (s, val) => ((ValueState<decimal>)s).Value = string.IsNullOrEmpty(val) ? (decimal)0 : Convert.ToDecimal(val) },
            { typeof(ValueState<bool>), (s, val) => ((ValueState<bool>)s).Value = (string.IsNullOrEmpty(val) ? false : Convert.ToBoolean(val)) },

            { typeof(ValueState<char>), (s, val) => ((ValueState<char>)s).Value = string.IsNullOrEmpty(val) ? (char)0 : Convert.ToChar(val)},

            { typeof(ValueState<Fraction>), (s, val) => ((ValueState<Fraction>)s).Value = string.IsNullOrEmpty(val) ? new Fraction() : Fraction.Parse(val)},

            { typeof(ValueState<V2i>), (s, val) => ((ValueState<V2i>)s).Value = string.IsNullOrEmpty(val) ? new V2i() : V2i.Parse(val) },
            { typeof(ValueState<V2d>), (s, val) => ((ValueState<V2d>)s).Value = string.IsNullOrEmpty(val) ? new V2d() : V2d.Parse(val) },
            { typeof(ValueState<V3d>), (s, val) => ((ValueState<V3d>)s).Value = string.IsNullOrEmpty(val) ? new V3d() : V3d.Parse(val) },
            { typeof(ValueState<C4b>), (s, val) => ((ValueState<C4b>)s).Value = string.IsNullOrEmpty(val) ? new C4b() : C4b.Parse(val) },
            { typeof(ValueState<M33d>), (s, val) => ((ValueState<M33d>)s).Value = string.IsNullOrEmpty(val) ? new M33d() : M33d.Parse(val) },

		};

        /// <summary>
        /// Formats each state's value for display. Convert.ToString uses the current culture, and
        /// the math types use their own ToString. Text read here and committed unchanged goes
        /// through the matching Parse entry in s_setters.
        /// </summary>
        static Dictionary<Type, Func<IState, string>> s_getters = new Dictionary<Type, Func<IState, string>>()
        {
            { typeof(StringState), s => ((StringState)s).Value },
            { typeof(ValueState<sbyte>), s => Convert.ToString(((ValueState<sbyte>)s).Value) },
            { typeof(ValueState<short>), s => Convert.ToString(((ValueState<short>)s).Value) },
            { typeof(ValueState<int>), s => Convert.ToString(((ValueState<int>)s).Value) },
            { typeof(ValueState<long>), s => Convert.ToString(((ValueState<long>)s).Value) },
                                    
            { typeof(ValueState<byte>), s => Convert.ToString(((ValueState<byte>)s).Value) },
            { typeof(ValueState<ushort>), s => Convert.ToString(((ValueState<ushort>)s).Value) },
            { typeof(ValueState<uint>), s => Convert.ToString(((ValueState<uint>)s).Value) },
            { typeof(ValueState<ulong>), s => Convert.ToString(((ValueState<ulong>)s).Value) },
                                    
            { typeof(ValueState<float>), s => Convert.ToString(((ValueState<float>)s).Value) },
            { typeof(ValueState<double>), s => Convert.ToString(((ValueState<double>)s).Value) },
            { typeof(ValueState<decimal>), s => Convert.ToString(((ValueState<decimal>)s).Value) },
            { typeof(ValueState<bool>), s => Convert.ToString(((ValueState<bool>)s).Value) },
            { typeof(ValueState<char>), s => Convert.ToString(((ValueState<char>)s).Value) },

            { typeof(ValueState<Fraction>), s => ((ValueState<Fraction>)s).Value.ToString() },
            
            { typeof(ValueState<V2i>), s => ((ValueState<V2i>)s).Value.ToString() },
            { typeof(ValueState<V2d>), s => ((ValueState<V2d>)s).Value.ToString() },
            { typeof(ValueState<V3d>), s => ((ValueState<V3d>)s).Value.ToString() },
            { typeof(ValueState<C4b>), s => ((ValueState<C4b>)s).Value.ToString() },
            { typeof(ValueState<M33d>), s => ((ValueState<M33d>)s).Value.ToString() },
		};

        #endregion
    }
}
