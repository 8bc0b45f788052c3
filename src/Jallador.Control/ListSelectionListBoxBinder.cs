/*
 * Binds a ListBox to a ListSelection in single or multiple selection. Init copies the box's
 * SelectionMode into the selection's MultiSelection flag. User selections flow into the selection
 * through SelectedValueChanged. TransferStateOut rebuilds the items and highlighted entries
 * whenever the selection's Generation has moved. The m_editMode flag links the two directions: it
 * is raised for the whole rebuild so the handler ignores events the rebuild itself causes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jallador.Runtime;
using System.Windows.Forms;


namespace Jallador.Control
{
    public class ListSelectionListBoxBinder<T> : IUserInterfaceStateBinder 
        where T : IEquatable<T>
    {

        ListSelection<T> m_listSelection;
        ListBox m_listBox;
        /// <summary>
        /// Starts at -1 so the first TransferStateOut rebuilds the box, unless Generation is -1.
        /// </summary>
        int m_currentGeneration = -1;
        bool m_editMode = false;

        public ListSelectionListBoxBinder()
        {
        }

        public void Init(ListSelection<T> listSelection,
                ListBox listBox)
        {
            m_listSelection = listSelection;
            m_listBox = listBox;
            // Only SelectionMode.One means single selection. None, MultiSimple and MultiExtended
            // all turn MultiSelection on.
            if (m_listBox.SelectionMode == SelectionMode.One)
                m_listSelection.MultiSelection = false;
            else
                m_listSelection.MultiSelection = true;

            m_listBox.SelectedValueChanged +=
                new EventHandler(OnSelectedValueChanged);
        }

        public void Init(IState state,
                    object uiElement)
        {
            Init((ListSelection<T>)state, (ListBox)uiElement);
        }

        public void Init(IState state, 
                    object form, string listBoxGetter)
        {
            var listBox = form.GetType().
                GetProperty(listBoxGetter).
                GetValue(form, null) as ListBox;
            if (listBox == null)
            {
                throw new ArgumentException("Could not get ListBox");
            }
            this.Init((ListSelection<T>)state, listBox);
        }
        
        void OnSelectedValueChanged(object sender, EventArgs e)
        {
            if (m_editMode)
                return;

            if (m_listSelection.MultiSelection)
            {
                // In multi mode the whole set of highlighted entries replaces the selection.
                // OfType drops any entry that is not a T.
                m_listSelection.SetSelectedItems(
                    m_listBox.SelectedItems.OfType<T>().ToList());
            }
            else
            {
                m_listSelection.SelectedItem =
                    (T)m_listBox.SelectedItem;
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

            m_editMode = true;
            m_listBox.Items.Clear();
            m_listBox.Items.AddRange(
                m_listSelection.Items.Select(x => (object)x).ToArray());
            if (m_listSelection.MultiSelection)
            {
                // The box's mode follows the selection's flag here. A box that started as
                // MultiSimple therefore becomes MultiExtended after a rebuild in multi mode.
                m_listBox.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
                m_listBox.SelectedItems.Clear();
                var selectedItems = new List<T>(); ;
                selectedItems.AddRange(m_listSelection.SelectedItems);
                foreach (T o in selectedItems)
                {
                    m_listBox.SelectedItems.Add(o);
                }
            }
            else
            {
                m_listBox.SelectionMode = System.Windows.Forms.SelectionMode.One;
                m_listBox.SelectedItems.Clear();
                m_listBox.SelectedItem = m_listSelection.SelectedItem;
            }
            m_editMode = false;
        }
    }
}
