using System;
using System.Collections.Generic;
using System.Linq;

using Jallador.SceneGraph;

namespace Jallador.State
{
    // for instances only, all states are also statesWithsync
    public static class IStateExtensions
    {
        public static void SyncAll(this IEnumerable<IStateWithSync> states)
        {
            // One batch on SyncLogger.Global surrounds every Sync call, and EndBatch runs only
            // after the last state has synced.
            SyncLogger.Global.StartBatch();
            states.Run(s => s.Sync());
            SyncLogger.Global.EndBatch();

        }

        public static void SyncAll(this IEnumerable<IStateWithSync> states, IEnumerable<Instance> instances)
        {
            SyncLogger.Global.StartBatch();
            // States and instances are paired by position, so state i syncs with instance i.
            // Instances must hold at least as many items as states, or indexing throws.
            var statesArray = states.ToArray(); // must be array
            var instancesArray = instances.ToArray(); // must be array

            for (int i = 0; i < states.Count(); i++)
            {
                statesArray[i].SyncWith(instancesArray[i]);
            }
            SyncLogger.Global.EndBatch();
        }

        // from https://stackoverflow.com/questions/29600346/adapt-an-object-to-ienumerable
        public static IEnumerable<IState> ToIEnumerable(
            this IState state
        ) { yield return state; }

        /// <summary>
        /// Adds the state to the given set without a name.
        /// </summary>
        public static void Register(
            this IState state,
            StateSet stateSet
        )
        {
            stateSet.Add(state);
        }


        /// <summary>
        /// Same as above, but the state is stored under the given name.
        /// </summary>
        public static void Register(
            this IState state,
            string name,
            StateSet stateSet
        )
        {
            stateSet.Add(name, state);
        }

        /// <summary>
        /// StateManager.Global is static, so a global registration is shared by every StateManager.
        /// </summary>
        public static void RegisterGlobal(
            this IState state
        )
        {
            StateManager.Global.Add(state);
        }

        public static void RegisterGlobal(
          this IState state,
          string name
      )
        {
            StateManager.Global.Add(name, state);
        }


        // each state has a generation, increased for each stateChanged event
        // this is used for undo/redo and for checking if states have changes since last look
        // keeping track for each state is usefull for states which are not part of the history, like fileSaveDuringEdit.HasChanges
        public static IEnumerable<int> AllGenerations(
          this IEnumerable<IState> states
          ) => states.Select(x => x.Generation);


        /// <summary>
        /// True only when the count and the order both match. With a snapshot of [3, 5] and current
        /// generations of [3, 6], it returns false.
        /// </summary>
        public static bool AllGenerationsEqual(
          this IEnumerable<IState> states,
          IEnumerable<int> generations
        ) => states.Select(x => x.Generation).SequenceEqual(generations);

    }
}
