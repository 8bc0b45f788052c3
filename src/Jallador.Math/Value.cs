using System;
using System.Collections.Generic;

namespace Jallador.Math
{
    /// <summary>
    /// An observable value: BeforeSet can change or cancel a write, AfterSet reports it,
    /// BeforeGet can override a read. Equal values are stored again (handlers cancel them if they wish).
    /// There is deliberately no implicit conversion to T (it makes calls ambiguous).
    /// </summary>
    public class Value<T> : IValue<T>
    {
        private T m_value;
        private List<Value<T>> m_targets;

        /// <summary>Creates a value holding default(T).</summary>
        public Value()
        { }

        /// <summary>Creates a value holding value.</summary>
        public Value(T value)
        {
            m_value = value;
        }

        #region Events

        /// <summary>Raised before a write; e.Cancel skips it, e.Override stores e.Value instead.</summary>
        public event EventHandler<ValueEventArgs<T>> BeforeSet;

        /// <summary>Raised after a write with the stored value.</summary>
        public event EventHandler<ValueEventArgs<T>> AfterSet;

        /// <summary>Raised on each read; setting e.Override makes the getter return e.Value.</summary>
        public event EventHandler<ValueEventArgs<T>> BeforeGet;

        #endregion

        /// <summary>The value. Setting it runs BeforeSet, stores, sets the connected values, then runs AfterSet.</summary>
        public T Val
        {
            get
            {
                // Read once so the check and the call see the same handlers; without an override
                // the stored value is returned.
                var handler = BeforeGet;
                if (handler == null) return m_value;
                var e = new ValueEventArgs<T>(m_value);
                handler(this, e);
                return e.Override ? e.Value : m_value;
            }
            set
            {
                var before = BeforeSet;
                if (before != null)
                {
                    var e = new ValueEventArgs<T>(value);
                    before(this, e);
                    if (e.Cancel) return;
                    // An override replaces the value used for storing, for the targets and for
                    // AfterSet.
                    if (e.Override) value = e.Value;
                }
                m_value = value;
                if (m_targets != null)
                {
                    // The list is copied first, so a target's handler may Connect or Disconnect
                    // during the loop. Values connected in a cycle keep writing each other unless
                    // a BeforeSet cancels.
                    foreach (var target in m_targets.ToArray()) target.Val = value;
                }
                var after = AfterSet;
                if (after != null) after(this, new ValueEventArgs<T>(value));
            }
        }

        #region Connections

        /// <summary>Makes target follow this value: each later write here is also written to target (nothing is copied now).</summary>
        public void Connect(Value<T> target)
        {
            if (m_targets == null) m_targets = new List<Value<T>>();
            // Duplicates are kept: connecting twice writes target twice, and Disconnect removes
            // one occurrence.
            m_targets.Add(target);
        }

        /// <summary>Ends a <see cref="Connect"/>.</summary>
        public void Disconnect(Value<T> target)
        {
            if (m_targets != null) m_targets.Remove(target);
        }

        #endregion
    }
}
