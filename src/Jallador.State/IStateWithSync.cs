/*
 * A state that can sync, on its own or with an Instance, read back named changed fields, and
 * signal syncs through the Synced event.
 */
using Jallador.Runtime;
using Jallador.SceneGraph;
using System;
using System.Collections.Generic;

namespace Jallador.State
{
    public interface IStateWithSync : IState, IGenerational
    {
        void Sync();
        void SyncWith(Instance instance);

        void ReadBack(Instance instance, IEnumerable<string> changedFields);

        event EventHandler<SyncedEventArgs> Synced;
        void SignalSync(IEnumerable<string> changedFields);
    }
}
