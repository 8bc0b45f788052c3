/*
 * Binds a NumericUpDown to a long state. Init sets the control's range to
 * long.MinValue..long.MaxValue with whole-number steps and no decimal places. It then subscribes
 * to ValueChanged, whose handler casts the control's decimal Value to long and stores it.
 * TransferStateOut copies the state back through the implicit long-to-decimal conversion, only
 * when the state reports ValueChanged.
 */
using System;
using Jallador.Runtime;
using System.Windows.Forms;


namespace Jallador.Control
{
    [RegisterTypeInfo]
    public class LongNumericUpDownBinder : IUserInterfaceStateBinder
    {

        SingleValueState<long> m_value;
        NumericUpDown m_numericUpDown;

        public LongNumericUpDownBinder()
        {
        }

        public void Init(SingleValueState<long> value,
                NumericUpDown numericUpDown)
        {
            m_value = value;
            m_numericUpDown = numericUpDown;
            // Every long fits exactly in a decimal, so these bounds are exact and keep the
            // handler's cast back to long in range.
            m_numericUpDown.Minimum = long.MinValue;
            m_numericUpDown.Maximum = long.MaxValue;
            m_numericUpDown.DecimalPlaces = 0;
            m_numericUpDown.Increment = 1;
            m_numericUpDown.ValueChanged +=
                new EventHandler(OnValueChanged);
        }

        public void Init(IState state,
                    object uiElement)
        {
            Init((SingleValueState<long>)state, (NumericUpDown)uiElement);
        }

        public void Init(IState state,
                    object form, string numericUpDownGetter)
        {
            var numericUpDown = form.GetType().
                GetProperty(numericUpDownGetter).
                GetValue(form, null) as NumericUpDown;
            if (numericUpDown == null)
            {
                throw new ArgumentException("Could not get NumericUpDown");
            }
            this.Init((SingleValueState<long>)state, numericUpDown);
        }

        void OnValueChanged(object sender, EventArgs e)
        {
            m_value.Value = (long)m_numericUpDown.Value;
        }

        public IState State
        {
            get { return m_value; }
        }

        public void TransferStateOut()
        {
            if (m_value.ValueChanged)
                m_numericUpDown.Value = m_value.Value;
        }
    }
}
