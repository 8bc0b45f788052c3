/*
 * A state that can clear its recorded history.
 */
using Jallador.Runtime;

namespace Jallador.State
{
    public interface IStateWithHistory : IState, IGenerational
    {
        void ResetHistory();
    }
}
