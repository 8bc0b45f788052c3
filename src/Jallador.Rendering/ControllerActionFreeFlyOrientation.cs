/*
 * Turns the camera in place from controller deltas: horizontal input yaws around UpVector and
 * vertical input pitches around the camera's current right axis. Each input axis is smoothed by an
 * exponential filter whose memory is DampingFactor. The smoothed value resets when the input
 * reverses sign or drops to zero, so motion does not coast after input stops. The combined
 * rotation is applied to the current forward and up directions, which are written back as Forward
 * and Sky.
 */
using Jallador.Math;
using System;

namespace Jallador.Rendering
{
    public class ControllerActionFreeFlyOrientation : IControllerAction
    {
        public V3d UpVector { get; set; }
        public double RightFactor { get; set; }
        public double UpFactor { get; set; }
        public Func<bool> IsActiveFunc { get; set; }

        public ControllerActionFreeFlyOrientation(double rightFactor, double upFactor, double dampingFactor)
        {
            this.RightFactor = rightFactor;
            this.UpFactor = upFactor;
            // Goes through the property, so the value is clamped to [0, 0.9999] and replaces the
            // 0.9 field default.
            this.DampingFactor = dampingFactor;
            this.UpVector = V3d.ZAxis;
        }

        private double m_damping = 0.9;
        private V2d m_damped = V2d.Zero;

        public void Perform(ControllableViewTrafo viewTrafo, ControllerState state)
        {
            // if we have an IsActiveFunction and the return value is false 
            // just return because the action is deactivated currently
            if (IsActiveFunc != null && !IsActiveFunc()) { return; }

            // kill damping if direction changes
            if (Fun.Sign(state.DeltaF.X) == -Fun.Sign(m_damped.X))
            {
                m_damped.X = 0.0;
            }
            if (Fun.Sign(state.DeltaF.Y) == -Fun.Sign(m_damped.Y))
            {
                m_damped.Y = 0.0;
            }


            var t = 1.0 - m_damping;

            if (state.DeltaF.X == 0)
            {
                m_damped.X = 0;
            }
            else
            {
                // Example with damping 0.9: a steady delta of 10 gives 1.0, then 1.9, then 2.71,
                // approaching 10 over later calls.
                m_damped.X = m_damping * m_damped.X + t * state.DeltaF.X;
            }

            if (state.DeltaF.Y == 0)
            {
                m_damped.Y = 0;
            }
            else
            {
                m_damped.Y = m_damping * m_damped.Y + t * state.DeltaF.Y;
            }

            var roll = new Rot3d(this.UpVector, m_damped.X * this.RightFactor);
            var pitch = new Rot3d(viewTrafo.Right.Val, m_damped.Y * this.UpFactor);
            var global = roll * pitch;

            var oldForward = viewTrafo.Forward.Val;
            var oldSky = viewTrafo.Up.Val;


            var newForward = global.TransformDir(oldForward);
            var newSky = global.TransformDir(oldSky);


            viewTrafo.Forward.Val = newForward;
            viewTrafo.Sky.Val = newSky;
        }

        public double DampingFactor
        {
            get { return m_damping; }
            // The upper bound keeps 1 - damping above zero; at exactly 1 the filtered value could
            // never change.
            set { m_damping = System.Math.Min(0.9999, System.Math.Max(0.0, value)); }
        }
    }
}
