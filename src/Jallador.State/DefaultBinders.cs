/*
 * Maps control types to binder types and builds binders from that map. Create picks the binder by
 * the exact runtime type of the control and instantiates it with its parameterless constructor.
 * CreateAndInit then attaches the states and spec. The per-field method runs this for each field
 * of an instance spec that has a control from the provider, and registers each result with
 * StateManager.Binders.
 */
using Jallador.Runtime;
using Jallador.SceneGraph;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jallador.State
{
    public static class DefaultBinders
    {
        private static Dictionary<Type, Type> m_dict = new Dictionary<Type, Type>();
        
        /// <summary>
        /// Registering a control type again replaces its earlier binder type, and RegisterMany does
        /// the same for each entry.
        /// </summary>
        public static void Register(Type controlType, Type binderType)
        {
            m_dict[controlType] = binderType;
        }

        public static void RegisterMany(Dictionary<Type, Type> dict)
        {
            foreach(var kvp in dict)
                m_dict[kvp.Key] = kvp.Value;
        }

        /// <summary>
        /// Lookup is by exact type, so a control subclass finds nothing unless it is registered
        /// itself. An unregistered type gives null rather than an exception.
        /// </summary>
        public static IBinder Create(Type controlType)
        {
            Type retVal = null;
            if (m_dict.TryGetValue(controlType, out retVal))
                return (IBinder)Activator.CreateInstance(retVal);

            return null;
        }

        public static IBinder CreateAndInit(IEnumerable<IState> states, ISpec spec, object target)
        {
            IBinder retVal = Create(target.GetType());

            if (retVal != null)
                retVal.Init(states, spec, target);
            
            return retVal;

        }

        public static List<IBinder> CreateBindersForEditableInstanceAndCustomControl(IEnumerable<EditableInstance> editableInstances, ISpec spec, IUISubControlProvider controlProvider)
        {
            var retVal = new List<IBinder>();

            // A spec that is not an InstanceSpec throws InvalidCastException here.
            var instanceSpec = (InstanceSpec)spec;

            bool syncImmediately = controlProvider.SyncImmediately;
            foreach (FieldSpec field in instanceSpec.Fields)
            {
                var uiControl = controlProvider.GetControl(field.Name);

                if (uiControl != null)
                {
                    //state could be dependent if the subfield is defined or not
                    var states = editableInstances.Select(x => x.GetSubState<IState>(field.Name));
                
                    var b = CreateAndInit(states, field, uiControl);
                    if (b == null) continue;

                    // With immediate sync, a change on any single binder syncs all the instances.
                    // Otherwise, syncing waits for the provider's Saved event.
                    if (syncImmediately) b.Changed += (s, e) =>
                    {
                        editableInstances.ToIEnumerableOfT<IStateWithSync>().SyncAll();
                    };
                                    
                    StateManager.Binders.Add(b);
                    retVal.Add(b);
                }
            }

            if (!syncImmediately) controlProvider.Saved += (s, e) => 
            {
                editableInstances.ToIEnumerableOfT<IStateWithSync>().SyncAll();
            };

            return retVal;
        }

    }
}
