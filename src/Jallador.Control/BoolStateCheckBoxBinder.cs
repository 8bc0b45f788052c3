/*
 * Same two-way CheckBox binding as for a boolean SingleValueState, but against a BoolState.
 * CheckedChanged pushes the box's Checked into the state, and TransferStateOut pulls the state
 * back into the box. Every Init overload ends in the typed one, which stores both objects and
 * subscribes the handler.
 */
using System;
using Jallador.Runtime;
using System.Windows.Forms;

namespace Jallador.Control
{
    [RegisterTypeInfo]
    public class BoolStateCheckBoxBinder : IUserInterfaceStateBinder
    {

        BoolState m_boolState;
        CheckBox m_checkBox;

        public BoolStateCheckBoxBinder()
        {
        }

        public void Init(BoolState boolState,
                CheckBox checkBox)
        {
            m_boolState = boolState;
            m_checkBox = checkBox;
            m_checkBox.CheckedChanged +=
                new EventHandler(OnCheckedChanged);
        }

        public void Init(IState state,
                    object uiElement)
        {
            Init((BoolState)state, (CheckBox)uiElement);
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
            this.Init((BoolState)state, checkBox);
        }

        void OnCheckedChanged(object sender, EventArgs e)
        {
            this.m_boolState.Value = m_checkBox.Checked;
        }

        public IState State
        {
            get { return m_boolState; }
        }

        public void TransferStateOut()
        {
            // The comparison skips the assignment when box and state already match. Otherwise,
            // setting Checked raises CheckedChanged, which stores the value just read back into
            // the state.
            if (m_checkBox.Checked != m_boolState.Value)
                m_checkBox.Checked = m_boolState.Value;
        }
    }
}
