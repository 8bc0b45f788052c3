/*
 * Adds helpers to any IBinder: optional connect and disconnect forwarding, removal from the shared
 * binder manager, and a guarded state swap. TryReplaceStates runs AreStatesReplaceableWith first
 * and calls ReplaceStates only when every new state has the exact runtime type of the binder's
 * first current state.
 */
using System.Collections.Generic;
using System.Linq;

using Jallador.Math;
using Jallador.SceneGraph;


namespace Jallador.State
{
    public static class IBinderExtensions
    {
        public static void Connect(this IBinder self)
        {
            // Binders that do not implement IBinderWithConnect are skipped silently, so calling
            // this on any binder is a no-op rather than an error.
            if (self is IBinderWithConnect) (self as IBinderWithConnect).Connect();
        }

        public static void Disconnect(this IBinder self)
        {
            if (self is IBinderWithConnect) (self as IBinderWithConnect).Disconnect();
        }

        public static void RemoveGlobal(this IBinder self)
        {
            StateManager.Binders.Remove(self);
        }

        public static bool AreStatesReplaceableWith(this IBinder self, IEnumerable<IState> newStates)
        {
            var oldStates = self.States;
            // First() throws InvalidOperationException when either sequence is empty. Types must
            // match exactly, so a subclass counts as different. Example: old ValueState<int> with
            // new states all ValueState<int> gives true; one ValueState<double> among them gives
            // false.
            var oldType = oldStates.First().GetType();
            var newType = newStates.First().GetType();

            if (oldType != newType || !newStates.All(s => s.GetType() == newType))
            {
                return false;
            }
            return true;
        }

        public static bool TryReplaceStates(this IBinder self, IEnumerable<IState> newStates, ISpec newSpec)
        {
            // On false the binder is left untouched and nothing is replaced.
            if (self.AreStatesReplaceableWith(newStates))
            {
                self.ReplaceStates(newStates, newSpec);
                return true;
            }
            else
            {
                return false;
            }
        }

    }
}
