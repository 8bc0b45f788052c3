using System.Collections.Generic;

namespace Jallador.Runtime
{
    /// <summary>
    /// A stack that holds at most <see cref="MaxItems"/> items: pushing past the limit drops the oldest.
    /// </summary>
    public class LimitedStack<T>
    {
        private LinkedList<T> m_items = new LinkedList<T>();
        private int m_maxItems;

        /// <summary>
        /// An empty stack holding at most maxItems items.
        /// </summary>
        public LimitedStack(int maxItems)
        {
            m_maxItems = maxItems;
        }

        /// <summary>
        /// The limit; lowering it drops the oldest items.
        /// </summary>
        public int MaxItems
        {
            get { return m_maxItems; }
            set { m_maxItems = value; Trim(); }
        }

        /// <summary>
        /// The number of items held.
        /// </summary>
        public int Count
        {
            get { return m_items.Count; }
        }

        /// <summary>
        /// Puts the item on top, dropping the oldest past the limit.
        /// </summary>
        public void Push(T item)
        {
            m_items.AddLast(item);
            Trim();
        }

        /// <summary>
        /// Takes the top item.
        /// </summary>
        public T Pop()
        {
            if (m_items.Count == 0) throw new System.InvalidOperationException("stack is empty");
            var item = m_items.Last.Value;
            m_items.RemoveLast();
            return item;
        }

        /// <summary>
        /// Drops all items.
        /// </summary>
        public void Clear()
        {
            m_items.Clear();
        }

        private void Trim()
        {
            while (m_items.Count > System.Math.Max(m_maxItems, 0)) m_items.RemoveFirst();
        }
    }
}
