/*
 * Wraps a Dictionary as an observable state value with a generation counter that grows on each
 * accepted change. Whole-value writes through the Value setter, SetValueCopy and SetFrom compare
 * contents first and do nothing when they are equal. Per-entry edits through the indexer, Remove
 * and Clear change the stored dictionary in place and then go through Update. Value and
 * GetValueCopy hand out fresh copies, so callers cannot edit the stored dictionary through them.
 */
namespace Jallador.State
{
    using System;
    using System.Collections.Generic;
    using Jallador.Runtime;
    using Jallador.SceneGraph;
    using System.Linq;

    public class DictionaryState<TKey, TValue> : IStateValue, IEquatable<DictionaryState<TKey, TValue>>
    {
        public DictionaryState()
        {
            m_value = new Dictionary<TKey, TValue>();
        }

        /// <summary>
        /// Stores the passed dictionary itself, not a copy, so later edits by the caller show up
        /// here without bumping Generation or raising Changed.
        /// </summary>
        public DictionaryState(Dictionary<TKey, TValue> value)
        {
            m_value = value;
        }

        public Dictionary<TKey, TValue> Value
        {
            get
            {
                return new Dictionary<TKey, TValue>(m_value);
            }
            set
            {
                SetValue(value, fireChanged: true);
            }
        }

        /// <summary>
        /// Content-equal input is ignored, so Generation counts only real changes; otherwise a copy
        /// is stored so the caller keeps no handle on it. With fireChanged false the generation
        /// still advances but no event is raised.
        /// </summary>
        private void SetValue(Dictionary<TKey, TValue> value, bool fireChanged)
        {
            if (DictionaryEquals(m_value, value))
            {
                return;
            }

            m_value = new Dictionary<TKey, TValue>(value);
            m_generation++;
            if (fireChanged)
            {
                var handler = Changed; if (handler != null) handler(this, new StateChangedEventArgs(this));
            }
        }

        /// <summary>
        /// Equal counts plus every key of a mapping to an object.Equals-equal value in b means b
        /// has exactly the same keys, so one pass over a suffices; entry order plays no part.
        /// </summary>
        private bool DictionaryEquals(Dictionary<TKey, TValue> a, Dictionary<TKey, TValue> b)
        {
            if (a.Count != b.Count)
            {
                return false;
            }

            foreach (var kvp in a)
            {
                var value = kvp.Value;

                TValue valueOfB;
                if (!b.TryGetValue(kvp.Key, out valueOfB) || !object.Equals(value, valueOfB))
                {
                    return false;
                }
            }

            return true;
        }

        public virtual TValue this[TKey key]
        {
            get
            {
                return m_value[key];
            }
            // Does nothing when the key already holds an equal value, and two nulls count as
            // equal; adding a new key and replacing a differing value each count as one change.
            set
            {
                if (m_value.ContainsKey(key) && object.Equals(m_value[key], value))
                {
                    return;
                }

                m_value[key] = value;

                Update();
            }
        }

        public bool Contains(TKey key)
        {
            return m_value.ContainsKey(key);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return m_value.TryGetValue(key, out value);
        }

        public bool Remove(TKey key)
        {
            if (m_value.Remove(key))
            {
                Update();
                return true;
            }

            return false;
        }

        public int EntryCount
        {
            get { return m_value.Count; }
        }

        public void Clear()
        {
            if (m_value.Count != 0)
            {
                m_value.Clear();
                Update();
            }
        }

        /// <summary>
        /// Copies the dictionary but leaves Generation as it is and raises no event; a value that
        /// is not a Dictionary&lt;TKey, TValue&gt; throws InvalidCastException.
        /// </summary>
        public void Init(object value)
        {
            var dict = (Dictionary<TKey, TValue>)value;
            m_value = new Dictionary<TKey, TValue>(dict);
        }

        /// <summary>
        /// The clone gets its own dictionary with the same entries, but it starts at Generation 0
        /// and has no Changed subscribers.
        /// </summary>
        public IState DeepClone()
        {
            return new DictionaryState<TKey, TValue>()
            {
                m_value = new Dictionary<TKey, TValue>(m_value)
            };
        }

        public void SetFrom(IState other, bool fireChanged)
        {
            // The cast throws when other is not a DictionaryState with the same type arguments;
            // other.Value is already a copy, and the second copy below keeps that snapshot
            // private.
            var otherState = (DictionaryState<TKey, TValue>)other;
            var otherValue = otherState.Value;

            if (DictionaryEquals(m_value, otherValue))
            {
                return;
            }

            m_value = new Dictionary<TKey, TValue>(otherValue);
            m_generation++;

            if (fireChanged)
            {
                var changed = Changed;
                if (changed != null) changed(this, new StateChangedEventArgs(this));
            }
        }

        /// <summary>
        /// Runs after an in-place edit has already changed m_value; unlike SetValue it always
        /// raises Changed.
        /// </summary>
        private void Update()
        {
            m_generation++;

            var changed = Changed;
            if (changed != null) changed(this, new StateChangedEventArgs(this));
        }

        public event EventHandler<StateChangedEventArgs> Changed;

        /// <summary>
        /// T must be Dictionary&lt;TKey, TValue&gt; or a type it converts to by reference,
        /// otherwise the cast through object throws InvalidCastException.
        /// </summary>
        public T GetValueCopy<T>()
        {
            var dict = new Dictionary<TKey, TValue>(m_value);
            return (T)(object)(dict);
        }

        public void SetValueCopy<T>(T value)
        {
            SetValueCopy(value, true);
        }

        public void SetValueCopy<T>(T value, bool fireChanged)
        {
            var dict = value as Dictionary<TKey, TValue>;
            if (dict == null) throw new InvalidCastException();

            SetValue(new Dictionary<TKey, TValue>(dict), fireChanged);
        }

        public bool ValueEquals(object value)
        {
            var dict = value as Dictionary<TKey, TValue>;

            return dict != null && DictionaryEquals(m_value, dict);
        }

        public int Generation
        {
            get { return m_generation; }
        }

        /// <summary>
        /// Hands both the dictionary and the generation counter by reference to the coder's Code
        /// method, under ordinals 0 and 1.
        /// </summary>
        public IEnumerable<FieldCoder> GetFieldCoders()
        {
            return new[]
            {
                new FieldCoder(0, "Value",  (c,o) => c.Code(ref ((DictionaryState<TKey, TValue>)o).m_value)),
                new FieldCoder(1, "Generation",  (c,o) => c.Code(ref ((DictionaryState<TKey, TValue>)o).m_generation)),
            };
        }

        /// <summary>
        /// Compares contents only and ignores Generation, so two states at different generations
        /// with the same entries are equal.
        /// </summary>
        public bool Equals(DictionaryState<TKey, TValue> other)
        {
            if (other == null)
            {
                return false;
            }

            if (!DictionaryEquals(m_value, other.m_value))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// XORs the entry count with the key hashes only, so values do not affect it and states
        /// that are equal, which have the same keys, hash alike; for int keys 5 and 3 the result is
        /// 2 ^ 5 ^ 3 = 4.
        /// </summary>
        public override int GetHashCode()
        {
            return m_value.Keys.Aggregate(m_value.Count, (h, k) => h ^ k.GetHashCode());
        }

        public override bool Equals(object other)
        {
            var otherState = other as DictionaryState<TKey, TValue>;
            if (otherState == null)
            {
                return false;
            }

            return this.Equals(otherState);
        }

        protected Dictionary<TKey, TValue> m_value;
        protected int m_generation;
    }
}
