/*
 * Binds a CheckedListBox to a ListSelection. User checks flow into the selection through
 * ItemCheck. TransferStateOut rebuilds the list's items and check marks from the selection, but
 * only when the selection's Generation differs from the one last rendered. Both modes are handled:
 * in multi-selection every checked item is selected, and in single selection checking an item
 * makes it the selected one.
 */
using System;
using Jallador.Runtime;
using System.Windows.Forms;


namespace Jallador.Control
{
    public class ListSelectionCheckedListBoxBinder<T> : IUserInterfaceStateBinder
        where T : IEquatable<T>
    {

        ListSelection<T> m_listSelection;
        CheckedListBox m_checkedListBox;
        /// <summary>
        /// Starts at -1 so the first TransferStateOut rebuilds the list, unless the selection's
        /// Generation is itself -1.
        /// </summary>
        int m_currentGeneration = -1;

        public ListSelectionCheckedListBoxBinder()
        {
        }

        public void Init(ListSelection<T> listSelection,
                CheckedListBox listBox)
        {
            m_listSelection = listSelection;
            m_checkedListBox = listBox;
            m_checkedListBox.ItemCheck +=
                new ItemCheckEventHandler(OnItemCheckChanged);
        }

        public void Init(IState state,
                    object uiElement)
        {
            Init((ListSelection<T>)state, (CheckedListBox)uiElement);
        }

        public void Init(IState state,
                    object form, string checkedListBoxGetter)
        {
            var checkedListBox = form.GetType().
                GetProperty(checkedListBoxGetter).
                GetValue(form, null) as CheckedListBox;
            if (checkedListBox == null)
            {
                throw new ArgumentException("Could not get CheckedListBox");
            }
            this.Init((ListSelection<T>)state, checkedListBox);
        }

        void OnItemCheckChanged(object sender, ItemCheckEventArgs e)
        {
            // ItemCheck fires before the check state changes, so the handler reads e.NewValue
            // rather than the box's current state. In single-selection mode, unchecking an item
            // leaves the selection as it is.
            var item = (T)m_checkedListBox.Items[e.Index];
            if (m_listSelection.MultiSelection)
            {
                if (e.NewValue == CheckState.Checked)
                    m_listSelection.AddSelectedItem(item);
                else
                    m_listSelection.RemoveSelectedItem(item);
            }
            else if (e.NewValue == CheckState.Checked)
            {
                m_listSelection.SelectedItem = item;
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

            // The handler is detached while items are re-added with their check marks, so the
            // rebuild is not reported back as user checks.
            m_checkedListBox.ItemCheck -= OnItemCheckChanged;
            m_checkedListBox.Items.Clear();
            foreach (T item in m_listSelection.Items)
            {
                m_checkedListBox.Items.Add(item, m_listSelection.MultiSelection
                    ? m_listSelection.SelectedItems.Contains(item)
                    : item.Equals(m_listSelection.SelectedItem));
            }
            m_checkedListBox.ItemCheck += OnItemCheckChanged;
        }
    }
}
