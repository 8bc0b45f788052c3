/*
 * Each Perform builds a pick ray from the camera at the current pointer position and control size,
 * and passes it to the callback given at construction.
 */
namespace Jallador.Rendering
{
    using System;
    using Jallador.Math;

    public class ControllerActionPick : IControllerAction
    {
        private Action<Ray3d> m_pickAction;

        public ControllerActionPick(Action<Ray3d> pickAction)
        {
            m_pickAction = pickAction;
        }

        public void Perform(ControllableViewTrafo viewTrafo, ControllerState state)
        {
            m_pickAction(state.Camera.CalculatePickRay(state.Pos, state.ControlSize));
        }
    }
}
