using System.Collections.Generic;

namespace Jallador.Algodat
{
    /// <summary>
    /// A dictionary whose lookups fall back to its parent when a key is not held here.
    /// </summary>
    public class InheritedDictionary<TKey, TValue>
    {
        private Dictionary<TKey, TValue> m_dict = new Dictionary<TKey, TValue>();
        private InheritedDictionary<TKey, TValue> m_parent;

        public InheritedDictionary(InheritedDictionary<TKey, TValue> parent)
        {
            m_parent = parent;
        }

        public InheritedDictionary<TKey, TValue> Parent
        {
            get { return m_parent; }
            set { m_parent = value; }
        }

        /// <summary>
        /// The value of the key here or in the nearest parent that holds it; setting stores it here.
        /// </summary>
        public TValue this[TKey key]
        {
            get
            {
                TValue value;
                if (!TryGetValue(key, out value)) throw new KeyNotFoundException(key.ToString());
                return value;
            }
            set { m_dict[key] = value; }
        }

        public bool ContainsKey(TKey key)
        {
            TValue value;
            return TryGetValue(key, out value);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            for (var d = this; d != null; d = d.m_parent)
                if (d.m_dict.TryGetValue(key, out value)) return true;
            value = default(TValue);
            return false;
        }

        /// <summary>
        /// The value of the key, or default(T) when no dictionary of the chain holds it.
        /// </summary>
        public T Get<T>(TKey key)
        {
            return Get(key, default(T));
        }

        public T Get<T>(TKey key, T defaultValue)
        {
            TValue value;
            return TryGetValue(key, out value) ? (T)(object)value : defaultValue;
        }
    }
}
