/*
 * A state that also exposes the IState items it contains.
 */
using System.Collections.Generic;

namespace Jallador.Control
{
    public interface IStateSet : IState
    {
        IEnumerable<IState> Items { get; }
    }
}
