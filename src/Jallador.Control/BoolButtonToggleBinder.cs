/*
 * Connects a Windows Forms Button to a boolean SingleValueState so that each click flips the
 * stored value. One of the Init overloads must run before any click is handled. The reflection
 * overload reads the button from a named property of the form, and the untyped overload casts its
 * arguments. Both end in the typed overload, which stores the references and subscribes to Click.
 * TransferStateOut is empty because the button shows nothing of the value.
 */
using System;
using Jallador.Runtime;
using System.Windows.Forms;


namespace Jallador.Control
{
    [RegisterTypeInfo]
    public class BoolButtonToggleBinder : IUserInterfaceStateBinder
    {

        SingleValueState<bool> m_value;
        Button m_button;

        public BoolButtonToggleBinder()
        {
        }

        public void Init(SingleValueState<bool> value,
                Button button)
        {
            m_value = value;
            m_button = button;
            m_button.Click += new EventHandler(OnClick);
        }

        public void Init(IState state,
                    object uiElement)
        {
            Init((SingleValueState<bool>)state, (Button)uiElement);
        }

        public void Init(IState state,
                    object form, string buttonGetter)
        {
            var button = form.GetType().
                GetProperty(buttonGetter).
                GetValue(form, null) as Button;
            if (button == null)
            {
                throw new ArgumentException("Could not get Button");
            }
            this.Init((SingleValueState<bool>)state, button);
        }

        void OnClick(object sender, EventArgs e)
        {
            m_value.Value = !m_value.Value;
        }

        public IState State
        {
            get { return m_value; }
        }

        public void TransferStateOut()
        {

        }
    }
}
