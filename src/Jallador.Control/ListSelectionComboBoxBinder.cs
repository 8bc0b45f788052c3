/*
 * Binds a ComboBox to a ListSelection as a single selection. Choosing an entry stores it as the
 * selection's SelectedItem. TransferStateOut refills the combo box from the selection's items and
 * reselects the current item whenever the selection's Generation has moved since the last refill.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jallador.Runtime;
using System.Windows.Forms;


namespace Jallador.Control
{
    public class ListSelectionComboBoxBinder<T> : IUserInterfaceStateBinder
        where T : IEquatable<T>
    {

        ListSelection<T> m_listSelection;
        ComboBox m_comboBox;
        /// <summary>
        /// Starts at -1 so the first TransferStateOut fills the combo box, unless Generation is
        /// also -1.
        /// </summary>
        int m_currentGeneration = -1;

        public ListSelectionComboBoxBinder()
        {
        }

        public void Init(ListSelection<T> listSelection,
                ComboBox comboBox)
        {
            m_listSelection = listSelection;
            m_comboBox = comboBox;
            m_comboBox.SelectedValueChanged +=
                new EventHandler(OnSelectedValueChanged);
        }

        public void Init(IState state,
                    object uiElement)
        {
            Init((ListSelection<T>)state, (ComboBox)uiElement);
        }

        public void Init(IState state,
                    object form, string comboBoxGetter)
        {
            var comboBox = form.GetType().
                GetProperty(comboBoxGetter).
                GetValue(form, null) as ComboBox;
            if (comboBox == null)
            {
                throw new ArgumentException("Could not get ComboBox");
            }
            this.Init((ListSelection<T>)state, comboBox);
        }

        void OnSelectedValueChanged(object sender, EventArgs e)
        {
            // The chosen entry is cast back to T. Entries put there by TransferStateOut are the
            // selection's own items, boxed as objects.
            m_listSelection.SelectedItem =
                (T)m_comboBox.SelectedItem;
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

            m_comboBox.Items.Clear();
            // Items are boxed because Items.AddRange takes an object array. The selection is
            // restored after the refill because Clear drops it.
            m_comboBox.Items.AddRange(m_listSelection.Items.Select(x => (object)x).ToArray());
            m_comboBox.SelectedItem = m_listSelection.SelectedItem;
            
        }
    }
}
