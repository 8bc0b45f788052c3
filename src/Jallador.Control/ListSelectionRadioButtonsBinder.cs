/*
 * Binds a fixed array of RadioButtons to a ListSelection by position, so button i stands for item
 * i. Checking a button makes the matching item the selected one. Whenever the selection's
 * Generation has changed since the last call, TransferStateOut relabels the buttons with their
 * items' text and sets which one is checked. Items beyond the number of buttons, and buttons
 * beyond the number of items, take no part in either direction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jallador.Runtime;
using System.Windows.Forms;


namespace Jallador.Control
{
    public class ListSelectionRadioButtonsBinder<T> : IUserInterfaceStateBinder
        where T : IEquatable<T>
    {

        ListSelection<T> m_listSelection;
        RadioButton[] m_radioButtons;
        int m_currentGeneration = -1;

        public ListSelectionRadioButtonsBinder()
        {
        }

        public void Init(ListSelection<T> listSelection,
                RadioButton[] radioButtons)
        {
            m_listSelection = listSelection;
            m_radioButtons = radioButtons;
            foreach (RadioButton r in m_radioButtons)
            {
                r.CheckedChanged +=
                    new EventHandler(OnSelectedValueChanged);
            }
        }

        public void Init(IState state,
                    object uiElement)
        {
            Init((ListSelection<T>)state, (RadioButton[])uiElement);
        }

        public void Init(IState state,
                    object form, string radioButtonsGetter)
        {
            var radioButtons = form.GetType().
                GetProperty(radioButtonsGetter).
                GetValue(form, null) as IEnumerable<RadioButton>;
            if (radioButtons == null)
            {
                throw new ArgumentException("Could not get radio buttons");
            }
            this.Init((ListSelection<T>)state, radioButtons.ToArray());
        }

        void OnSelectedValueChanged(object sender, EventArgs e)
        {
            RadioButton senderRadioButton = (RadioButton)sender;
            // CheckedChanged fires both for the button being checked and for the one being
            // unchecked. Only the newly checked one updates the selection.
            if (!senderRadioButton.Checked)
                return;

            // The loop stops at the shorter of the two lengths; for example, 3 items and 2 buttons
            // map only items 0 and 1.
            for (int i = 0; i < m_listSelection.Items.Count && 
                    i < m_radioButtons.Length; i++)
            {
                if (senderRadioButton == m_radioButtons[i])
                    m_listSelection.SelectedItem = m_listSelection.Items[i];
            }

        }

        public IState State
        {
            get { return m_listSelection; }
        }

        public void TransferStateOut()
        {
            if (m_currentGeneration == m_listSelection.Generation)
                return;

            m_currentGeneration = m_listSelection.Generation;

            for (int i = 0; i < m_listSelection.Items.Count && 
                        i < m_radioButtons.Length; i++)
            {
                T t = m_listSelection.Items[i];
                m_radioButtons[i].Text = t.ToString();
                // With no selected item, every mapped button is unchecked.
                if (m_listSelection.SelectedItem != null)
                {
                    if (m_listSelection.SelectedItem.Equals(t))
                        m_radioButtons[i].Checked = true;
                    else
                        m_radioButtons[i].Checked = false;
                }
                else
                {
                    m_radioButtons[i].Checked = false;
                }
            }
        }
    }
}
