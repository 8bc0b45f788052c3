/*
 * Zooms using whichever delta axis moved more, falling back to the Y axis when XFactor is zero.
 * For an OrthoCamera it changes Width. Otherwise it moves the camera along Forward, scaled by
 * sensitivity and DistanceFactor.
 */
using Jallador.Math;
using System;

namespace Jallador.Rendering
{
    public class ControllerActionMayaZoom : IControllerAction
    {
        public double XFactor { get; set; }
        public double YFactor { get; set; }
        public double DistanceFactor { get; set; }
        public Func<bool> IsActiveFunc {get;set;}

        public ControllerActionMayaZoom(double factor)
            : this(factor, factor)
        {
        }

        /// <summary>
        /// Width written by the previous call, starting at 1.0; scaling dz by it makes orthographic
        /// zoom steps relative to the current size.
        /// </summary>
        private double mLastWidth = 1.0;

        public ControllerActionMayaZoom(double xfactor, double yfactor)
        {
            XFactor = xfactor;
            YFactor = yfactor;
            this.DistanceFactor = 1.0;
        }

        public void Perform(ControllableViewTrafo viewTrafo, ControllerState state)
        {
            // if we have an IsActiveFunction and the return value is false 
            // just return because the action is deactivated currently
            if (IsActiveFunc != null && !IsActiveFunc()) { return; }

            var dx = state.DeltaF.X;
            var dy = state.DeltaF.Y;

            var dz = ((Fun.Abs(dx) > Fun.Abs(dy)) && XFactor != 0.0 ? XFactor * dx : YFactor * dy);
            if (dz == 0.0) { return; }

            var ocam = state.Camera as OrthoCamera;
            if (ocam != null)
            {
                // Example: mLastWidth 8, Width 8 and dz 0.25 give 6; the result never goes below
                // 0.01.
                var w = ocam.Width.Val - mLastWidth * dz;
                if (w <= 0.01) { w = 0.01; }
                ocam.Width.Val = w;
                mLastWidth = w;
            }
            else
            {
                dz *= state.Sensitivity;
                dz *= DistanceFactor;


                viewTrafo.Location.Val += viewTrafo.Forward.Val * dz;
            }
        }
    }
}
