/*
 * Holds a list of items plus either one selected item or, in multi-selection mode, a list of
 * selected items. Every mutating member funnels into Update. Update reconciles the selection with
 * the items and the mode, bumps a generation counter and raises Changed. The ItemsChanged and
 * SelectedItemsChanged flags stay set until ResetAccumulatedState clears them, which makes them
 * per-frame signals. GetFieldCoders exposes the fields to a coder by index and name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime;
using Jallador.Runtime;

namespace Jallador.Control
{
    public class ListSelection<T> : IState, IGenerational, IFieldCodeable where T : IEquatable<T>
    {
        private List<T> m_items;
        private bool m_multiSelection;
        private T m_selectedItem;
        private List<T> m_selectedItems;
        private bool m_itemsChanged;
        private bool m_selectedItemsChanged;
        /// <summary>
        /// Counts Update calls; constructors do not call Update, so a new instance starts at 0.
        /// </summary>
        private int m_generation;

        #region ctor

        public ListSelection()
        {
            m_items = new List<T>();
            m_selectedItem = default(T);
        }

        /// <summary>
        /// The cast selects the IEnumerable overload; without it the call would bind back to this
        /// same constructor.
        /// </summary>
        public ListSelection(params T[] items)
            : this((IEnumerable<T>)items)
        {
        }

        public ListSelection(IEnumerable<T> items)
        {
            m_items = new List<T>(items);
            // The first item becomes the selection, and an empty sequence leaves default(T).
            // m_selectedItems stays null until Update runs.
            m_selectedItem = m_items.Count > 0 ? m_items[0] : default(T);
        }

        #endregion

        #region Public API

        public List<T> Items
        {
            get { return m_items; }
            set
            {
                // The comparison is element by element, so assigning another list with equal
                // contents changes nothing and does not bump the generation.
                bool isSameItemList = m_items.SequenceEqual(value);
                if (!isSameItemList)
                {
                    m_itemsChanged = true;
                    // The caller's list object itself is stored, not a copy.
                    m_items = value;
                    Update();
                }
            }
        }

        public bool MultiSelection
        {
            get { return m_multiSelection; }
            set
            {
                // Update runs even when the value is unchanged, so every set raises Changed.
                m_multiSelection = value;
                Update();
            }
        }

        /// <summary>
        /// only valid in one frame; no interpolation!
        /// </summary>
        public bool ItemsChanged
        {
            get { return m_itemsChanged; }
        }

        /// <summary>
        /// only valid in one frame; no interpolation!
        /// </summary>
        public bool SelectedItemsChanged
        {
            get { return m_selectedItemsChanged; }
        }

        public T SelectedItem
        {
            get { return m_selectedItem; }
            set
            {
                // A null current selection always counts as different, so setting null over null
                // still flags a change.
                if (m_selectedItem == null || !m_selectedItem.Equals(value))
                {
                    m_selectedItem = value;
                    m_selectedItemsChanged = true;
                    Update();
                }
            }
        }

        public List<T> SelectedItems
        {
            get { return m_selectedItems; }
            set
            {
                // List.Equals compares references, so any other list instance counts as a change
                // even when its contents are identical.
                if (m_selectedItems == null || !m_selectedItems.Equals(value))
                {
                    m_selectedItems = value;
                    m_selectedItemsChanged = true;
                    Update();
                }
            }
        }

        public void AddItem(T value)
        {
            if (!m_items.Contains(value))
            {
                m_items.Add(value);
                m_itemsChanged = true;
                Update();
            }
        }

        public void AddItems(List<T> values)
        {
            bool weAddedItems = false;
            foreach(T val in values)
            {
                if(!m_items.Contains(val))
                {
                    m_items.Add(val);
                    weAddedItems = true;
                }
            }
            if(weAddedItems)
            {
                m_itemsChanged = true;
                Update();
            }
        }

        public void SetSelectedItems(List<T> values)
        {
            bool isSameSelectedItemList = m_selectedItems.SequenceEqual(values);
            if(!isSameSelectedItemList)
            {
                // The old list object is emptied before the reference is replaced, so any other
                // holder of that list sees it cleared.
                m_selectedItems.Clear();
                m_selectedItems = values;
                m_selectedItemsChanged = true;
                Update();
            }
        }

        public void AddSelectedItem(T value)
        {
            if (!m_selectedItems.Contains(value))
            {
                m_selectedItems.Add(value);
                m_selectedItemsChanged = true;
                Update();
            }
        }

        public void RemoveSelectedItem(T value)
        {
            m_selectedItems.Remove(value);
            // A change is flagged and Update runs even when value was not in the list.
            m_selectedItemsChanged = true;
            Update();
        }


        private void Update()
        {
            // In multi mode the single selection is reset and the selected list is filtered to
            // items still present in a new list. For example, a selection of [a, c] with items [a,
            // b] becomes [a].
            if (m_multiSelection)
            {
                m_selectedItem = default(T);
                if (m_selectedItems == null) m_selectedItems = new List<T>();
                
                m_selectedItems = m_selectedItems.Where(x => m_items.Contains(x)).ToList();
            }
            else
            {
                // In single mode the list selection is dropped, and a selected item that is no
                // longer among the items falls back to default(T).
                m_selectedItems = null;
                if (!m_items.Contains(m_selectedItem)) m_selectedItem = default(T);
            }
            m_generation++;

            // Copying to a local first means the handler cannot become null between the check and
            // the call.
            EventHandler handler = Changed;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        #endregion

        #region IState Members

        public void ResetAccumulatedState()
        {
            // Clearing here is what limits the two flags to the span between resets.
            m_itemsChanged = false;
            m_selectedItemsChanged = false;
        }

        public object Obj
        {
            get;
            set;
        }

        #endregion

        #region Serialization

        public int Generation => m_generation;

        public event EventHandler Changed;

        /// <summary>
        /// Each coder pairs a fixed index and a name with a lambda. The lambda casts the object to
        /// ListSelection&lt;T&gt; and passes the field by ref, so the coder can read or assign it
        /// directly.
        /// </summary>
        public IEnumerable<FieldCoder> GetFieldCoders()
        {
            return new[]
            {
                new FieldCoder(0, "Items", (cod, o) =>
                        cod.Code<T>(ref ((ListSelection<T>)o).m_items)),

                new FieldCoder(1, "ItemsChanged", (cod, o) =>
                        cod.Code(ref ((ListSelection<T>)o).m_itemsChanged)),

                new FieldCoder(2, "MultiSelection", (cod, o) =>
                        cod.Code(ref ((ListSelection<T>)o).m_multiSelection)),

                new FieldCoder(3, "SelectedItem", (cod, o) =>
                        cod.Code<T>(ref ((ListSelection<T>)o).m_selectedItem)),

                new FieldCoder(4, "SelectedItems", (cod, o) =>
                        cod.Code<T>(ref ((ListSelection<T>)o).m_selectedItems)),

                new FieldCoder(5, "Generation", (cod, o) =>
                        cod.Code(ref ((ListSelection<T>)o).m_generation))
            };
        }

        #endregion
    }
}
