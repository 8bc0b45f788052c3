using System;
using System.Collections.Generic;
using Jallador.Runtime;

namespace Jallador.Control
{
    /// <summary>
    /// A set of states (the controllers of a render task), and the global set with its binders.
    /// </summary>
    public class StateSet : IStateSet
    {
        private static readonly StateSet s_globalSet = new StateSet();
        private Dictionary<string, Type> m_globalBinders = new Dictionary<string, Type>();

        /// <summary>
        /// Queue of the state events; it is the kernel's queue.
        /// </summary>
        public static CommandQueue CQ
        {
            get { return Kernel.CQ; }
        }

        public static StateSet GlobalSet
        {
            get { return s_globalSet; }
        }

        /// <summary>
        /// The states of this set (none: nothing adds states to it).
        /// </summary>
        public IStateSet Local
        {
            get { return this; }
        }

        /// <summary>
        /// Registers a binder type by name; the binder is created with the state it binds.
        /// </summary>
        public void RegisterGlobalBinder(string name, Type binderType)
        {
            m_globalBinders[name] = binderType;
        }

        #region IStateSet Members

        public IEnumerable<IState> Items
        {
            get { return new IState[0]; }
        }

        public void ResetAccumulatedState()
        {
        }

        public object Obj
        {
            get;
            set;
        }

        #endregion
    }
}
