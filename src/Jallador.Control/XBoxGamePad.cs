/*
 * An IState whose reset does nothing and whose Obj is a plain auto-property.
 */
namespace Jallador.Control
{
	public class XBoxGamePad : IState
	{
		#region IState implementation

	    public void ResetAccumulatedState()
	    {
	    }

	    public object Obj
	    {
	        get;
	        set;
	    }

	    #endregion
	}
}
