/*
 * Binds a NumericUpDown to a double state. Init widens the control to the full decimal range,
 * shows five decimal places and steps by 0.1. It then listens to ValueChanged, whose handler
 * converts the decimal Value to double and stores it. TransferStateOut goes the other way,
 * converting the double to decimal, but only when the state reports ValueChanged.
 */
using System;
using Jallador.Runtime;
using System.Windows.Forms;


namespace Jallador.Control
{
    [RegisterTypeInfo]
    internal class DoubleNumericUpDownBinder : IUserInterfaceStateBinder
    {

        SingleValueState<double> m_value;
        NumericUpDown m_numericUpDown;

        public void Init(SingleValueState<double> value,
                NumericUpDown numericUpDown)
        {
            m_value = value;
            m_numericUpDown = numericUpDown;
            m_numericUpDown.Minimum = decimal.MinValue;
            m_numericUpDown.Maximum = decimal.MaxValue;
            m_numericUpDown.DecimalPlaces = 5;
            m_numericUpDown.Increment = 0.1M;
            m_numericUpDown.ValueChanged +=
                new EventHandler(OnValueChanged);
        }

        public void Init(IState state,
                    object uiElement)
        {
            Init((SingleValueState<double>)state, (NumericUpDown)uiElement);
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
            this.Init((SingleValueState<double>)state, numericUpDown);
        }

        void OnValueChanged(object sender, EventArgs e)
        {
            m_value.Value = (double)m_numericUpDown.Value;
        }

        public IState State
        {
            get { return m_value; }
        }

        public void TransferStateOut()
        {
            // Because of the ValueChanged gate, a state that has not changed leaves the control's
            // current Value as it is.
            if (m_value.ValueChanged)
                m_numericUpDown.Value = (decimal)m_value.Value;
        }
    }
}
