/*
 * Contract for state that holds an Obj value and can reset accumulated state.
 */
namespace Jallador.Control
{
	public interface IState
	{
		void ResetAccumulatedState();
		object Obj { get; set; }
	}
}
