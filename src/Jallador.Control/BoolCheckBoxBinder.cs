/*
 * Two-way binding between a CheckBox and a boolean SingleValueState. Checking or unchecking the
 * box writes Checked into the state through the CheckedChanged handler, and TransferStateOut
 * copies the state back into the box. The three Init overloads all end in the typed one, which
 * must run before either direction is used.
 */
using System;
using Jallador.Runtime;
using System.Windows.Forms;


namespace Jallador.Control
{
    [RegisterTypeInfo]
    internal class BoolCheckBoxBinder : IUserInterfaceStateBinder
    {

        SingleValueState<bool> m_value;
        CheckBox m_checkBox;

        public void Init(SingleValueState<bool> value,
                CheckBox checkBox)
        {
            m_value = value;
            m_checkBox = checkBox;
            m_checkBox.CheckedChanged +=
                new EventHandler(OnCheckedChanged);
        }

        public void Init(IState state,
                    object uiElement)
        {
            Init((SingleValueState<bool>)state, (CheckBox)uiElement);
        }

        public void Init(IState state,
                    object form, string checkBoxGetter)
        {
            var checkBox = form.GetType().
                GetProperty(checkBoxGetter).
                GetValue(form, null) as CheckBox;
            if (checkBox == null)
            {
                throw new ArgumentException("Could not get CheckBox");
            }
            this.Init((SingleValueState<bool>)state, checkBox);
        }

        void OnCheckedChanged(object sender, EventArgs e)
        {
            m_value.Value = m_checkBox.Checked;
        }

        public IState State
        {
            get { return m_value; }
        }

        public void TransferStateOut()
        {
            // Checked is assigned only when box and state disagree. When it is assigned,
            // CheckedChanged fires and writes the same value back into the state.
            if (m_checkBox.Checked != m_value.Value)
                m_checkBox.Checked = m_value.Value;
        }
    }
}
