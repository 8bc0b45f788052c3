/*
 * Binds a text box to a double state using invariant-culture text. Typing raises TextChanged: text
 * that parses is stored, and unparsable text leaves the state unchanged. TransferStateOut either
 * re-reads the box while the user is editing it or rewrites the box with the state rounded to two
 * decimals.
 */
using System;
using Jallador.Runtime;
using System.Windows.Forms;
using System.Globalization;

namespace Jallador.Control
{
    [RegisterTypeInfo]
    public class DoubleTextBoxBinder : IUserInterfaceStateBinder
    {

        SingleValueState<double> m_value;
        TextBoxBase m_textBox;

        public DoubleTextBoxBinder()
        {
        }

        public void Init(SingleValueState<double> value,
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
            Init((SingleValueState<double>)state, (TextBoxBase)uiElement);
        }

        public void Init(IState state,
                    object form, string textBoxGetter)
        {
            var textBoxBase = form.GetType().
                GetProperty(textBoxGetter).
                GetValue(form, null) as TextBoxBase;
            if (textBoxBase == null)
            {
                throw new ArgumentException("Could not get TextBox");
            }
            this.Init((SingleValueState<double>)state, textBoxBase);
        }

        void OnTextChanged(object sender, EventArgs e)
        {
            double newValue;
            // NumberStyles.Float with the invariant culture accepts forms such as "-1.5" or "2e3",
            // with '.' as the decimal separator. "1,5" fails to parse and is ignored.
            if (Double.TryParse(m_textBox.Text, NumberStyles.Float,
                CultureInfo.InvariantCulture.NumberFormat, out newValue))
            {
                m_value.Value = newValue;
            }
        }

        public IState State
        {
            get { return m_value; }
        }

        public void TransferStateOut()
        {
            // A focused box with unsaved edits is never overwritten, so partial input survives.
            // Otherwise the state is shown formatted, e.g. 3.14159 becomes "3.14". The handler is
            // detached during the write so the rounded text is not parsed back into the state, and
            // Modified is reset afterwards.
            if (m_textBox.Modified && m_textBox.Focused)
            {
                OnTextChanged(null, null);
            }
            else
            {
                string formattedDouble = m_value.Value.ToString("0.00", CultureInfo.InvariantCulture);
                m_textBox.TextChanged -= new EventHandler(OnTextChanged);
                m_textBox.Text = formattedDouble;
                m_textBox.TextChanged += new EventHandler(OnTextChanged);
                m_textBox.Modified = false;
            }
        }
    }
}
