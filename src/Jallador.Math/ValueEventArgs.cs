using System;

namespace Jallador.Math
{
    /// <summary>
    /// Arguments of the BeforeSet, AfterSet and BeforeGet events of <see cref="Value{T}"/> and <see cref="GetValue{T}"/>.
    /// </summary>
    public class ValueEventArgs<T> : EventArgs
    {
        /// <summary>The value being set, stored or got. A field, so that e.Value.Normalize() changes it in place.</summary>
        public T Value;

        /// <summary>BeforeSet: skip the store and AfterSet.</summary>
        public bool Cancel;

        /// <summary>BeforeSet: store Value instead of the value passed. BeforeGet: the getter returns Value.</summary>
        public bool Override;

        /// <summary>Creates the arguments for the given value.</summary>
        public ValueEventArgs(T value)
        {
            Value = value;
        }
    }
}
