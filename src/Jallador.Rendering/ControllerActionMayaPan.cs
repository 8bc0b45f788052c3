/*
 * Pans the camera by moving its Location along its Right and Up directions; orientation is left
 * unchanged. For perspective cameras the delta is scaled by the factors, the controller
 * sensitivity and DistanceFactor. For an OrthoCamera the delta is taken as a fraction of the
 * visible width and height, and the factors contribute only their sign.
 */
using Jallador.Math;
using System;

namespace Jallador.Rendering
{
    public class ControllerActionMayaPan : IControllerAction
    {
        public double RightFactor { get; set; }
        public double UpFactor { get; set; }
        public double DistanceFactor {get;set;}
        public Func<bool> IsActiveFunc { get; set; }

        public ControllerActionMayaPan(double factor)
            : this(factor, factor)
        {
        }
        public ControllerActionMayaPan(double rightFactor, double upFactor)
        {
            this.RightFactor = rightFactor;
            this.UpFactor = upFactor;
            this.DistanceFactor = 1.0;
        }

        public void Perform(ControllableViewTrafo viewTrafo, ControllerState state)
        {
            // if we have an IsActiveFunction and the return value is false 
            // just return because the action is deactivated currently
            if (IsActiveFunc != null && !IsActiveFunc()) { return; }

            var updatedF = state.DeltaF * new V2d(RightFactor, UpFactor);
            // Zero input, or both factors zero, leaves the camera untouched, in the orthographic
            // case as well.
            if (updatedF == V2d.OO)
            {
                return;
            }

            var ocam = state.Camera as OrthoCamera;
            if (ocam == null)
            {
                updatedF *= state.Sensitivity;
                updatedF *= DistanceFactor;

                var d = viewTrafo.Right.Val * updatedF.X - viewTrafo.Up.Val * updatedF.Y;
                viewTrafo.Location.Val += d;
            }
            else
            {
                
                var panX = state.DeltaF.X * Fun.Sign(RightFactor);
                var panY = state.DeltaF.Y * Fun.Sign(UpFactor);
                // Example: Width 20 and DeltaF.X 0.05 with a positive RightFactor move the camera
                // 1 unit along Right.
                var d = viewTrafo.Right.Val * panX * ocam.Width.Val - viewTrafo.Up.Val * panY * ocam.Height.Val;
                viewTrafo.Location.Val += d;
            }

            
        }
    }
}
