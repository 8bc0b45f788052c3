/*
 * Groups per-field sub-binders for a set of EditableInstance states. When a sub-binder reports a
 * change, the instances are synced at once, unless the spec carries the SaveButtonSync key; in
 * that case syncing happens only through OnSaveButtonClicked. ReplaceStates and
 * AreStatesReplaceableWith fan out to the sub-binders, handing each the sub-state of its field
 * taken from every instance.
 */
using Jallador.Runtime;
using Jallador.SceneGraph;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jallador.State
{
    using System.Windows.Forms;
    /// <summary>
    /// Binder that handles EditableInstance
    /// </summary>
    public class EditableInstanceBinder : IBinder
    {
        private bool m_saveButtonSync = false;
        private Control m_control;
        private Dictionary<string, IBinder> m_binders = new Dictionary<string, IBinder>();

        #region IBinder Functions
        public event EventHandler Changed;

        public EditableInstanceBinder(IEnumerable<IState> states, ISpec spec, object target)
        {
            Init(states, spec, target);
        }

        public void AddSubBinder(string name, IBinder binder)
        {
            // ReplaceStates looks sub-binders up by field name, so a binder stored under a name
            // that is not a field of the spec never receives new states.
            m_binders[name] = binder;
            binder.Changed += OnSubBinderChanged;
        }

        public void OnSubBinderChanged(object sender, EventArgs e)
        {
            if (!m_saveButtonSync) m_states.ToIEnumerableOfT<IStateWithSync>().SyncAll(); // synchronize states not only when save button is pressed, but immediately
            // The event is forwarded with the sub-binder as sender, not this binder.
            if (Changed != null) Changed(sender, e);
        }

        public bool AreStatesReplaceableWith(IEnumerable<IState> newStates)
        {
            // The check uses exact type equality, so subclasses of EditableInstance are refused.
            // An empty sequence passes, and each sub-binder then decides on an empty set.
            if (!newStates.All((IState s) =>  { return s.GetType() == typeof(EditableInstance); } ))
                return false;

            var newEInstances = newStates.ToIEnumerableOfT<EditableInstance>();

            foreach (var kvp in m_binders)
            {
                var states = newEInstances.Select(ei => ei.GetSubState<IState>(kvp.Key));
                if (!kvp.Value.AreStatesReplaceableWith(states))
                    return false;
            }

            return true;
        }

        public void OnSaveButtonClicked(object sender, EventArgs e)
        {
            m_states.ToIEnumerableOfT<IStateWithSync>().SyncAll();
        }

        public void Init(IEnumerable<IState> states, ISpec spec, object target)
        {
            m_states = states.ToList();
            m_control = target as Control;
            
            // The states are stored before this check runs. Any state that is not exactly an
            // EditableInstance then throws ArgumentException.
            if (!states.All((IState s) => { return s.GetType() == typeof(EditableInstance); }))
                throw new ArgumentException("only works for EditableInstances");

            var instanceSpec = (InstanceSpec)spec;

            // Only the presence of the key matters; its value is never read.
            m_saveButtonSync = instanceSpec.ContainsKey("SaveButtonSync");
        }

        List<IState> m_states;
        public IEnumerable<IState> States
        {
            get { return m_states; }
        }

        /// <summary>
        /// Allows exchanging the states that are attached to the binder
        /// </summary>
        /// <param name="states"></param>
        /// <param name="spec"></param>
        public void ReplaceStates(IEnumerable<IState> states, ISpec spec)
        {
            m_states = states.ToList();
            var instanceSpec = (InstanceSpec)spec;
            var eInstances = states.ToIEnumerableOfT<EditableInstance>(); ;
            m_saveButtonSync = instanceSpec.ContainsKey("SaveButtonSync");
            
            foreach (FieldSpec field in instanceSpec.Fields)
            {
                IBinder binder;
                if (m_binders.TryGetValue(field.Name, out binder))
                {
                    //state could be dependent if the subfield is defined or not
                    var field_states = eInstances.Select(ei => ei.GetSubState<IState>(field.Name)).ToArray();
                    // With no instances, or when the first instance has no sub-state for this
                    // field, the sub-binder is given the whole instances instead of per-field
                    // sub-states. Only the first entry is tested, so for example [null, s2] still
                    // counts as missing.
                    if (field_states.Length == 0 || field_states[0] == null)
                    {
                        binder.ReplaceStates(states, field);
                    }
                    else
                    {
                        binder.ReplaceStates(field_states, field);
                    }
                }
            }
        }

        #endregion
    }
}
