/*
 * Keeps a named registry of states that holds each state only through a WeakReference, so an entry
 * lives only as long as something else references its state. Every public member except
 * InternalAdd takes one shared SpinLock. Three side lists track the entries whose state also
 * implements IStateWithAccumulation, IStateWithHistory or IStateWithSync, and InternalAdd, Remove
 * and Cleanup keep them in step with the main dictionary. An Instance is keyed by its TypeName
 * followed directly by its InstanceName, and Get creates and registers a state for it on first
 * request.
 */
namespace Jallador.State
{
    using Jallador.SceneGraph;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading;

    public abstract class StateSet : IStateSet
    {
        /// <summary>
        /// Returns null both for an unknown key and for an entry whose state has been collected;
        /// dead entries stay in the table until Cleanup or Remove drops them.
        /// </summary>
        public IState Get(string key)
        {
            IState state = null;

            WeakReference wr = null;
            bool lockTaken = false;
            try
            {
                m_spinLock.Enter(ref lockTaken);
                if (m_states.TryGetValue(key, out wr) && wr.IsAlive)
                {
                    state = (IState)wr.Target;
                }
            }
            finally
            {
                if (lockTaken) m_spinLock.Exit();
            }

            return state;
        }

        /// <summary>
        /// A live entry is returned as it is; a missing or collected one is filled with
        /// DefaultStates.CreateAndInit(key). That call runs while the lock is held, so state
        /// construction and Init must not call back into this set.
        /// </summary>
        public IState Get(Instance key)
        {
            WeakReference wr = null;
            IState state = null;
            var name = key.TypeName + key.InstanceName;

            bool lockTaken = false;
            try
            {
                m_spinLock.Enter(ref lockTaken);
                if (m_states.TryGetValue(name, out wr) && wr.IsAlive)
                {
                    state = (IState)wr.Target;
                    return state;
                }

                state = DefaultStates.CreateAndInit(key);
                InternalAdd(name, state);

                return state;
            }
            finally
            {
                if (lockTaken) m_spinLock.Exit();
            }
        }

        /// <summary>
        /// If the stored EditableInstance wraps a different Instance object with the same names,
        /// the entry is dropped and built again from key, so the result wraps key itself. Get and
        /// Remove each take the lock on their own, so another thread can act between them.
        /// </summary>
        public EditableInstance GetEditableInstance(Instance key)
        {
            var ei = this.Get(key) as EditableInstance;
            if (!object.ReferenceEquals(ei.Instance, key))
            {
                var name = key.TypeName + key.InstanceName;
                this.Remove(name);
                ei = this.Get(key) as EditableInstance;
            }
            return ei;
        }

        /// <summary>
        /// Registers the state under a newly generated GUID string and returns that name, which is
        /// the only way to find it by name later.
        /// </summary>
        public string Add(IState state)
        {
            string name = System.Guid.NewGuid().ToString();

            bool lockTaken = false;
            try
            {
                m_spinLock.Enter(ref lockTaken);
                InternalAdd(name, state);

                return name;
            }
            finally
            {
                if (lockTaken) m_spinLock.Exit();
            }
        }

        /// <summary>
        /// If name already holds a live state, that state stays and the passed one is not stored.
        /// </summary>
        public void Add(string name, IState state)
        {
            bool lockTaken = false;
            try
            {
                m_spinLock.Enter(ref lockTaken);
                InternalAdd(name, state);
            }
            finally
            {
                if (lockTaken) m_spinLock.Exit();
            }
        }

        /// <summary>
        /// Takes no lock itself, so callers must already hold m_spinLock. A live entry wins over
        /// the new state. A collected entry keeps its WeakReference object, which is pointed at the
        /// new state and then taken out of each side list and re-added according to the new state's
        /// interfaces, so list membership follows the current target.
        /// </summary>
        public void InternalAdd(string name, IState state)
        {
            WeakReference wr = null;
            if (m_states.TryGetValue(name, out wr) && wr.IsAlive)
            {
                return;
            }

            if (wr == null)
            {
                wr = new WeakReference(state);
                m_states[name] = wr;

                if (state is IStateWithAccumulation)
                {
                    m_statesWithAccumulation.Add(wr);
                }

                if (state is IStateWithHistory)
                {
                    m_statesWithHistory.Add(wr);
                }

                if (state is IStateWithSync)
                {
                    m_statesWithSync.Add(wr);
                }
            }
            else
            {
                wr.Target = state;

                m_statesWithAccumulation.Remove(wr);
                m_statesWithHistory.Remove(wr);
                m_statesWithSync.Remove(wr);
                if (state is IStateWithAccumulation) m_statesWithAccumulation.Add(wr);
                if (state is IStateWithHistory) m_statesWithHistory.Add(wr);
                if (state is IStateWithSync) m_statesWithSync.Add(wr);
            }
        }

        /// <summary>
        /// Scans every entry and compares by reference, because states are keyed by name and not by
        /// value.
        /// </summary>
        public bool Contains(IState state)
        {
            bool lockTaken = false;
            try
            {
                m_spinLock.Enter(ref lockTaken);

                bool found = false;
                foreach (var wr in m_states.Values)
                {
                    if (wr.IsAlive && wr.Target == state)
                    {
                        found = true;
                        break;
                    }
                }

                return found;
            }
            finally
            {
                if (lockTaken) m_spinLock.Exit();
            }
        }

        /// <summary>
        /// A name whose state was collected reports false even though its entry still exists.
        /// </summary>
        public bool Contains(string name)
        {
            bool lockTaken = false;
            try
            {
                m_spinLock.Enter(ref lockTaken);

                return m_states.ContainsKey(name) && m_states[name].IsAlive;
            }
            finally
            {
                if (lockTaken) m_spinLock.Exit();
            }
        }

        public bool Contains(Instance instance)
        {
            return Contains(instance.TypeName + instance.InstanceName);
        }

        public void Remove(string name)
        {
            bool lockTaken = false;
            try
            {
                m_spinLock.Enter(ref lockTaken);

                if (m_states.ContainsKey(name))
                {
                    var wr = m_states[name];
                    m_states.Remove(name);

                    m_statesWithAccumulation.Remove(wr);
                    m_statesWithHistory.Remove(wr);
                    m_statesWithSync.Remove(wr);
                }
            }
            finally
            {
                if (lockTaken) m_spinLock.Exit();
            }
        }

        /// <summary>
        /// Finds the entry by reference with a full scan; if the same state is registered under
        /// several names, only the last one met in the enumeration is removed.
        /// </summary>
        public void Remove(IState state)
        {
            var key = string.Empty;
            WeakReference wr = null;

            bool lockTaken = false;
            try
            {
                m_spinLock.Enter(ref lockTaken);

                foreach (var kvp in m_states)
                {
                    var value = kvp.Value;
                    if (value.IsAlive)
                    {
                        if (value.Target == state)
                        {
                            key = kvp.Key;
                            wr = value;
                        }
                    }
                }

                if (!string.IsNullOrEmpty(key))
                {
                    m_states.Remove(key);

                    m_statesWithAccumulation.Remove(wr);
                    m_statesWithHistory.Remove(wr);
                    m_statesWithSync.Remove(wr);
                }
            }
            finally
            {
                if (lockTaken) m_spinLock.Exit();
            }
        }

        /// <summary>
        /// Dead keys are copied into an array first because a Dictionary cannot be changed while it
        /// is being enumerated; each one is then dropped from the side lists and the table.
        /// </summary>
        public void Cleanup()
        {
            bool lockTaken = false;
            try
            {
                m_spinLock.Enter(ref lockTaken);

                var remove = (from x in m_states where !x.Value.IsAlive select x.Key).ToArray();
                foreach (var rk in remove)
                {
                    var wr = m_states[rk];
                    m_statesWithAccumulation.Remove(wr);
                    m_statesWithHistory.Remove(wr);
                    m_statesWithSync.Remove(wr);
                    m_states.Remove(rk);
                }
            }
            finally
            {
                if (lockTaken) m_spinLock.Exit();
            }
        }

        /// <summary>
        /// States collected since registration give a null Target and are skipped.
        /// </summary>
        public void ResetAccumulatedState()
        {
            bool lockTaken = false;
            try
            {
                m_spinLock.Enter(ref lockTaken);

                m_statesWithAccumulation.Select(x => (IStateWithAccumulation)x.Target).Where(x => x != null).Run(
                    x => x.ResetAccumulatedState());
            }
            finally
            {
                if (lockTaken) m_spinLock.Exit();
            }
        }

        public void ResetHistory()
        {
            bool lockTaken = false;
            try
            {
                m_spinLock.Enter(ref lockTaken);

                m_statesWithHistory.Select(x => (IStateWithHistory)x.Target).Where(x => x != null).Run(
                    x => x.ResetHistory());
            }
            finally
            {
                if (lockTaken) m_spinLock.Exit();
            }
        }

        /// <summary>
        /// ToArray builds the snapshot inside the lock, so callers enumerate a fixed array after
        /// the lock is released, not the live dictionary.
        /// </summary>
        public IEnumerable<IState> Items
        {
            get
            {
                bool lockTaken = false;
                try
                {
                    m_spinLock.Enter(ref lockTaken);
                    return m_states.Where(x => x.Value.IsAlive)
                        .Select(x => (IState)x.Value.Target)
                        .ToArray();
                }
                finally
                {
                    if (lockTaken) m_spinLock.Exit();
                }
            }
        }

        private Dictionary<string, WeakReference> m_states = new Dictionary<string, WeakReference>();

        private List<WeakReference> m_statesWithAccumulation = new List<WeakReference>();
        private List<WeakReference> m_statesWithHistory = new List<WeakReference>();
        private List<WeakReference> m_statesWithSync = new List<WeakReference>();

        /// <summary>
        /// SpinLock is a mutable struct, so it must stay a plain field and be entered through the
        /// field itself. It is not reentrant, so no locked section may call another member that
        /// takes the lock.
        /// </summary>
        private SpinLock m_spinLock = new SpinLock();
    }

    public class GlobalStates : StateSet {}
    public class LocalStates : StateSet {}
    public static class InstanceStateExtensions
    {
        public static IState GetState(this Instance self)
        {
            return StateManager.Global.Get(self);
        }

        /// <summary>
        /// Select is lazy, so each enumeration of the result calls Get again, which can create and
        /// register states for instances not yet present.
        /// </summary>
        public static IEnumerable<IState> GetStates(this IEnumerable<Instance> self)
        {
            return self.Select(i => StateManager.Global.Get(i));
        }

        public static EditableInstance GetEditableInstance(this Instance self)
        {
            return StateManager.Global.GetEditableInstance(self);
        }

        public static IEnumerable<EditableInstance> GetEditableInstances(this IEnumerable<Instance> self)
        {
            return self.Select(i => StateManager.Global.GetEditableInstance(i));
        }
    }
}
