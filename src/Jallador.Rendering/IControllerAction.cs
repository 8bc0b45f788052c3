/*
 * Declares an action a controller performs on a ControllableViewTrafo using ControllerState.
 */
using System.Windows.Forms;

namespace Jallador.Rendering
{
    public interface IControllerAction
    {
        void Perform(ControllableViewTrafo controllableViewTrafo, ControllerState state);
    }
}
