/*
 * Carries the data for state notifications: StateChangedEventArgs pairs the changed state with
 * optional sub-state details, and SyncedEventArgs lists the field names a sync changed.
 */
using System;
using System.Collections.Generic;


namespace Jallador.State
{
    public class StateChangedEventArgs : EventArgs
    {
        public readonly IState State;
        public readonly List< SubStateInfo> SubStates;

        // constructors
        public StateChangedEventArgs(IState state)
        {
            State = state;
            // SubStates stays null for whole-state changes, so handlers must null-check before
            // iterating.
            SubStates = null;
        }
        public StateChangedEventArgs(IState state, SubStateInfo subState)
        {
            State = state;
            SubStates = new List<SubStateInfo> { subState };
        }
        public StateChangedEventArgs(IState state, List<SubStateInfo> subStates)
        {
            State = state;
            // The caller's list is stored by reference, so later changes to it show through these
            // args.
            SubStates = subStates;
        }

    }


    public class SyncedEventArgs : EventArgs
    {
        public readonly IEnumerable<string> ChangedFields;
        public SyncedEventArgs(IEnumerable<string> changedFields)
        {
            ChangedFields = changedFields;
        }
    }
}
