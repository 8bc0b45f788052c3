/*
 * Exposes a group of states as one enumerable.
 */
using System.Collections.Generic;

namespace Jallador.State
{
    public interface IStateSet
    {
        IEnumerable<IState> Items { get; }
    }
}
