using System;
using System.Collections.Generic;
using System.Linq;
using Jallador.SceneGraph;

namespace Jallador.State
{
    /// <summary>
    /// The editable state of an <see cref="SceneGraph.Instance"/>: one sub-state per field (made by
    /// <see cref="DefaultStates"/>), edited freely and written back to the instance by <see cref="Sync"/>
    /// through <see cref="SyncLogger"/>, which makes the write undoable.
    /// </summary>
    public class EditableInstance : IStateWithSync
    {
        private Instance m_instance;
        private Dictionary<string, IState> m_subStates = new Dictionary<string, IState>();
        private int m_generation;

        /// <summary>
        /// The edited instance.
        /// </summary>
        public Instance Instance
        {
            get { return m_instance; }
        }

        /// <summary>
        /// The sub-state of the field, or null when the field has none.
        /// </summary>
        public T GetSubState<T>(string field) where T : class
        {
            IState state;
            return m_subStates.TryGetValue(field, out state) ? state as T : null;
        }

        /// <summary>
        /// Counts up when a sub-state changes.
        /// </summary>
        public int Generation
        {
            get { return m_generation; }
        }

        public event EventHandler<StateChangedEventArgs> Changed;

        public event EventHandler<SyncedEventArgs> Synced;

        /// <summary>
        /// Edits the given instance: makes a sub-state for each field holding a value that has a state type.
        /// </summary>
        public void Init(object instance)
        {
            m_instance = (Instance)instance;
            m_subStates.Clear();
            foreach (var field in m_instance.Keys.ToArray())
            {
                var value = m_instance[field];
                var state = value == null ? null : DefaultStates.CreateAndInit(value);
                if (state == null) continue;
                var name = field;
                state.Changed += (s, e) => OnChanged(new StateChangedEventArgs(this, new SubStateInfo { State = state, Name = name }));
                m_subStates[field] = state;
            }
        }

        public IState DeepClone()
        {
            var clone = new EditableInstance();
            clone.Init(m_instance);
            clone.SetFrom(this, false);
            return clone;
        }

        /// <summary>
        /// Takes the sub-state values of another editable instance.
        /// </summary>
        public void SetFrom(IState other, bool fireChanged)
        {
            foreach (var kvp in ((EditableInstance)other).m_subStates)
            {
                IState state;
                if (m_subStates.TryGetValue(kvp.Key, out state)) state.SetFrom(kvp.Value, false);
            }
            if (fireChanged) OnChanged(new StateChangedEventArgs(this));
            else m_generation++;
        }

        /// <summary>
        /// Writes the changed sub-state values into the instance.
        /// </summary>
        public void Sync()
        {
            SyncWith(m_instance);
        }

        /// <summary>
        /// Writes the sub-state values that differ from the fields of the given instance into it, as one undoable operation.
        /// </summary>
        public void SyncWith(Instance instance)
        {
            var fields = new List<SyncLogger.InstanceFieldOp>();
            foreach (var kvp in m_subStates)
            {
                var state = kvp.Value as IStateValue;
                object oldValue;
                instance.TryGetValue(kvp.Key, out oldValue);
                if (state == null || state.ValueEquals(oldValue)) continue;
                var newValue = state.GetValueCopy<object>();
                if (oldValue != null && oldValue.GetType().IsEnum) newValue = Enum.ToObject(oldValue.GetType(), newValue);
                fields.Add(new SyncLogger.InstanceFieldOp { FieldName = kvp.Key, OldValue = oldValue, NewValue = newValue, State = state });
            }
            SyncLogger.Global.Execute(new SyncLogger.InstanceOp { Instance = instance, SyncedState = this, Fields = fields });
        }

        /// <summary>
        /// Reads the given fields of the instance (repaired by its spec) back into the sub-states.
        /// </summary>
        public void ReadBack(Instance instance, IEnumerable<string> changedFields)
        {
            foreach (var field in changedFields)
            {
                var state = GetSubState<IStateValue>(field);
                object value;
                if (state != null && instance.TryGetValue(field, out value)) state.SetValueCopy(value);
            }
        }

        /// <summary>
        /// Raises <see cref="Synced"/>.
        /// </summary>
        public void SignalSync(IEnumerable<string> changedFields)
        {
            var handler = Synced;
            if (handler != null) handler(this, new SyncedEventArgs(changedFields));
        }

        private void OnChanged(StateChangedEventArgs args)
        {
            m_generation++;
            var handler = Changed;
            if (handler != null) handler(this, args);
        }
    }
}
