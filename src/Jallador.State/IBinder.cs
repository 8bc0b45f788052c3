/*
 * Declares binders that tie a set of states and a spec to a target object. Connect/disconnect
 * support and transfer of state in each direction are split into separate optional interfaces that
 * callers can test for.
 */
using System.Collections.Generic;
using Jallador.Runtime;
using Jallador.SceneGraph;

namespace Jallador.State
{
    public interface IBinder : IMutable
    {
        void Init(IEnumerable<IState> states, ISpec spec, object target);
        IEnumerable<IState> States { get; }

        void ReplaceStates(IEnumerable<IState> states, ISpec spec);
    }

    public interface IBinderWithConnect : IBinder, IMutable
    {
        void Connect();

        void Disconnect();

        bool IsConnected { get; }
    }

    public interface IBinderWithTransferStateIn : IBinder, IMutable
    {
        void TransferStateIn();
    }

    public interface IBinderWithTransferStateOut : IBinder, IMutable
    {
        void TransferStateOut();
    }
}
