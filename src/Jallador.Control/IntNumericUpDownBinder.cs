/*
 * Binds a NumericUpDown to an int state. Init limits the control to the int range with
 * whole-number steps and no decimal places. It then subscribes to ValueChanged, so control edits
 * are cast to int and stored. TransferStateOut writes the state into the control only when the
 * state reports ValueChanged. The reflection and untyped Init overloads resolve or cast the
 * control and then call the typed one.
 */
using System;
using Jallador.Runtime;
using System.Windows.Forms;


namespace Jallador.Control
{
    [RegisterTypeInfo]
    internal class IntNumericUpDownBinder : IUserInterfaceStateBinder
    {

        SingleValueState<int> m_value;
        NumericUpDown m_numericUpDown;

        public void Init(SingleValueState<int> value,
                NumericUpDown numericUpDown)
        {
            m_value = value;
            m_numericUpDown = numericUpDown;
            // These bounds keep the control's Value inside the int range for the cast in
            // OnValueChanged. An int converts implicitly to decimal for the write-back.
            m_numericUpDown.Minimum = int.MinValue;
            m_numericUpDown.Maximum = int.MaxValue;
            m_numericUpDown.DecimalPlaces = 0;
            m_numericUpDown.Increment = 1;
            m_numericUpDown.ValueChanged +=
                new EventHandler(OnValueChanged);
        }

        public void Init(IState state,
                    object uiElement)
        {
            Init((SingleValueState<int>)state, (NumericUpDown)uiElement);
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
            this.Init((SingleValueState<int>)state, numericUpDown);
        }

        void OnValueChanged(object sender, EventArgs e)
        {
            m_value.Value = (int) m_numericUpDown.Value;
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
