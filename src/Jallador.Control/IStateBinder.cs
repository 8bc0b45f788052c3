/*
 * Contract for binders that expose their State and transfer state out on demand.
 */
namespace Jallador.Control
{
	public interface IStateBinder
	{
		IState State { get; }
		void TransferStateOut();
	}
}
