/*
 * Defines the basic state contract: initialize from an object, deep clone, copy from another
 * state, and raise Changed. IStateValue adds typed value copies.
 */
using Jallador.SceneGraph;
using System;

using Jallador.Runtime;

namespace Jallador.State
{
    public interface IState : IGenerational
    {
        void Init(object value);

        IState DeepClone();

        /// <summary>
        /// fireChanged decides whether copying raises the Changed event.
        /// </summary>
        void SetFrom(IState other, bool fireChanged);

        event EventHandler<StateChangedEventArgs> Changed;
    }

    public interface IStateValue : IState, IGenerational
    {
        T GetValueCopy<T>();

        void SetValueCopy<T>(T value);

        void SetValueCopy<T>(T value, bool fireChanged);

        bool ValueEquals(object otherValue);
    }
}
