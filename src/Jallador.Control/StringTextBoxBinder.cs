using System;
using Jallador.Runtime;
using System.Windows.Forms;

namespace Jallador.Control
{
    /// <summary>
    /// Binds a <see cref="SingleValueState{T}"/> of string to a TextBox.
    /// </summary>
    [RegisterTypeInfo]
    public class StringTextBoxBinder : IUserInterfaceStateBinder
    {
        SingleValueState<string> m_value;
        TextBoxBase m_textBox;

        public void Init(SingleValueState<string> value,
                TextBoxBase textBox)
        {
            m_value = value;
            m_textBox = textBox;
            m_textBox.TextChanged +=
                new EventHandler(OnTextChanged);
        }

        public void Init(IState state,
                    object uiElement)
        {
            Init((SingleValueState<string>)state, (TextBoxBase)uiElement);
        }

        public void Init(IState state,
                    object form, string textBoxGetter)
        {
            var textBox = form.GetType().
                GetProperty(textBoxGetter).
                GetValue(form, null) as TextBoxBase;
            if (textBox == null)
            {
                throw new ArgumentException("Could not get TextBox");
            }
            this.Init((SingleValueState<string>)state, textBox);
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
