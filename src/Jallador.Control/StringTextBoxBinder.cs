/*
 * Keeps a string state and a text box in step both ways: Init hooks TextChanged so every edit
 * stores the box's text in the state, and TransferStateOut writes the state back only when it
 * changed since the state's last reset.
 */
using System;
using System.Windows.Forms;

namespace Jallador.Control
{
    /// <summary>
    /// Binds a <see cref="SingleValueState{T}"/> of string to a TextBox.
    /// </summary>
    public class StringTextBoxBinder : IUserInterfaceStateBinder
    {
        SingleValueState<string> m_value;
        TextBoxBase m_textBox;

        public void Init(IState state,
                    object uiElement)
        {
            m_value = (SingleValueState<string>)state;
            m_textBox = (TextBoxBase)uiElement;
            m_textBox.TextChanged +=
                new EventHandler(OnTextChanged);
        }

        public void Init(IState state,
                    object form, string textBoxGetter)
        {
            // Reads the named property of the form by reflection and binds the element it returns.
            Init(state, form.GetType().GetProperty(textBoxGetter).GetValue(form, null));
        }

        void OnTextChanged(object sender, EventArgs e)
        {
            m_value.Value = m_textBox.Text;
        }

        public IState State
        {
            get { return m_value; }
        }

        public void TransferStateOut()
        {
            if (m_value.ValueChanged)
                m_textBox.Text = m_value.Value;
        }
    }
}
