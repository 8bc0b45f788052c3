/*
 * A state whose accumulated data can be reset.
 */
using Jallador.Runtime;

namespace Jallador.State
{
    public interface IStateWithAccumulation : IState, IGenerational
    {
        void ResetAccumulatedState();
    }
}
