using System;
using System.Collections.Generic;

using Jallador.Runtime;
using Jallador.SceneGraph;

namespace Jallador.State
{
/// events for notifying instance rule processing.
/// users can pass arbitrary parameters
/// the framework uses the parameter instance
    public static class RuleUpdateEvents
    {

        /// type for Rule Update Event    
        public struct Args 
        {
            /// <summary>
            /// Subscribers match on InstanceNameAsSymbol, not on reference, so any Instance with
            /// the same symbol triggers the same handlers.
            /// </summary>
            public SceneGraph.Instance Instance;
            /// <summary>
            /// The field-list overloads of AttachToInstanceUpdate and OnUpdate pass this on
            /// unchanged. The plain Action overloads ignore it.
            /// </summary>
            public IEnumerable<string> UpdatedFields;
        } 

        // rule update event
        public static Jallador.Runtime.EventDescription<Args> InstanceUpdated = new Jallador.Runtime.EventDescription<Args>("Jallador.State.RuleUpdateEvents.InstanceUpdated");

        /// register to rule update event
        /// register once per instance, not per state
        /// otherwise the action is executed multiple times
        public static IDisposable AttachToInstanceUpdate(
            SceneGraph.Instance instance,
            Action action
        ) => SyncLogger.Global.Where(InstanceUpdated).Where(x => x.Args.Instance.InstanceNameAsSymbol == instance.InstanceNameAsSymbol).Subscribe(x => action());


        /// register to rule update event
        /// register once per instance, not per state
        /// otherwise the action is executed multiple times
        public static IDisposable AttachToInstanceUpdate(
            SceneGraph.Instance instance,
            Action< IEnumerable<string> > actionWithUpdatedFieldsAsParameter
        ) => SyncLogger.Global.Where(InstanceUpdated).Where(x => x.Args.Instance.InstanceNameAsSymbol == instance.InstanceNameAsSymbol).Subscribe(x => actionWithUpdatedFieldsAsParameter(x.Args.UpdatedFields));




        // extension method syntax for instance.OnUpdate(action)
        public static IDisposable OnUpdate(
            this SceneGraph.Instance instance,
            Action action
        ) => AttachToInstanceUpdate(instance, action);
        
        
        // extension method syntax for instance.OnUpdate(action)
        public static IDisposable OnUpdate(
            this SceneGraph.Instance instance,
            Action<IEnumerable<string>> actionWithUpdatedFieldsAsParameter
        ) => AttachToInstanceUpdate(instance, actionWithUpdatedFieldsAsParameter);
    }

}
