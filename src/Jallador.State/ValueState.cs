using System;
using System.Collections.Generic;

namespace Jallador.State
{
    /// <summary>
    /// A state holding one value of type T. Setting a different value counts up the generation and
    /// raises Changed. Values of another type (a boxed enum for an int state) are converted.
    /// </summary>
    public class ValueState<T> : IStateValue
    {
        private T m_value;
        private int m_generation;

        /// <summary>
        /// The value; setting a different one counts up the generation and raises Changed.
        /// </summary>
        public T Value
        {
            get { return m_value; }
            set { SetValue(value, true); }
        }

        /// <summary>
        /// Counts up with every change.
        /// </summary>
        public int Generation
        {
            get { return m_generation; }
        }

        public event EventHandler<StateChangedEventArgs> Changed;

        /// <summary>
        /// Sets the value without counting up the generation or raising Changed.
        /// </summary>
        public void Init(object value)
        {
            m_value = Copy(Convert(value));
        }

        /// <summary>An independent state with the same value and generation.</summary>
        public IState DeepClone()
        {
            var clone = (ValueState<T>)MemberwiseClone();
            clone.Changed = null;
            clone.m_value = Copy(m_value);
            return clone;
        }

        public void SetFrom(IState other, bool fireChanged)
        {
            SetValue(((ValueState<T>)other).m_value, fireChanged);
        }

        public T2 GetValueCopy<T2>()
        {
            return (T2)(object)Copy(m_value);
        }

        public void SetValueCopy<T2>(T2 value)
        {
            SetValueCopy(value, true);
        }

        public void SetValueCopy<T2>(T2 value, bool fireChanged)
        {
            SetValue(Convert(value), fireChanged);
        }

        /// <summary>Whether the state holds the given value (converted to T).</summary>
        public bool ValueEquals(object otherValue)
        {
            return AreEqual(m_value, Convert(otherValue));
        }

        /// <summary>
        /// Whether two values are the same; element-wise for collections.
        /// </summary>
        protected virtual bool AreEqual(T a, T b)
        {
            return EqualityComparer<T>.Default.Equals(a, b);
        }

        /// <summary>
        /// A copy of the value that the state owns (the value itself for immutable values).
        /// </summary>
        protected virtual T Copy(T value)
        {
            return value;
        }

        private void SetValue(T value, bool fireChanged)
        {
            if (AreEqual(m_value, value)) return;
            m_value = Copy(value);
            m_generation++;
            var handler = Changed;
            if (fireChanged && handler != null) handler(this, new StateChangedEventArgs(this));
        }

        private static T Convert(object value)
        {
            if (value == null) return default(T);
            if (value is T) return (T)value;
            return (T)System.Convert.ChangeType(value, typeof(T));
        }
    }
}
