/*
 * Orbits the camera around a center point from mouse drag and keeps it looking at that center. If
 * something else moved the camera between calls, the center can follow that movement.
 */
namespace Jallador.Rendering
{
    using System;
    using Jallador.Math;

    public class ControllerActionRollingBall : IControllerAction
    {
        public double Factor { get; set; }
        public bool MoveCenterAlongWithCamera { get; set; }
        public bool IgnoreDepthMovementWhenMovingCenterAlongWithCamera { get; set; }
        public bool FixSkyVector { get; set; }
        public Func<bool> IsActiveFunc { get; set; }

        V3d m_center = V3d.Zero;
        V3d? m_lastLoc = null;

        public ControllerActionRollingBall(V3d center, double factor)
        {
            m_center = center;
            this.Factor = factor;
            MoveCenterAlongWithCamera = true;
            IgnoreDepthMovementWhenMovingCenterAlongWithCamera = true;
        }

        /// <summary>
        /// Clearing the last location stops the next call from shifting the newly set center by
        /// stale camera movement.
        /// </summary>
        public V3d Center { get { return m_center; } set { m_lastLoc = null; m_center = value; } }
        public void SetLocation(V3d location) { m_lastLoc = location; }

        public void Perform(ControllableViewTrafo viewTrafo, ControllerState state)
        {
            if (this.IsActiveFunc != null && !this.IsActiveFunc())
                return;

            if (m_lastLoc != null && MoveCenterAlongWithCamera)
            {
                var dir = viewTrafo.Location.Val - m_lastLoc.Value;

                if (IgnoreDepthMovementWhenMovingCenterAlongWithCamera)
                {
                    // Keeps only the sideways and vertical part of the movement by dropping the
                    // view-space depth component.
                    dir = viewTrafo.Trafo.Backward.TransformDir(viewTrafo.Trafo.Forward.TransformDir(dir).XYO);
                }

                m_center += dir;
            }

            // Vertical drag turns about the Right axis and horizontal drag turns about Up; the
            // angle is the drag length times Factor.
            var dxy = new V2d(state.DeltaF.Y, -state.DeltaF.X);

            if (dxy == V2d.OO)
            {
                // The location is still recorded so the next call measures camera movement from
                // here.
                m_lastLoc = viewTrafo.Location.Val;
                return;
            }

            var axis = viewTrafo.Right.Val * dxy.X - viewTrafo.Up.Val * dxy.Y;
            var rot = new Rot3d(axis, -dxy.Length * this.Factor);
            var pos = rot.TransformDir(viewTrafo.Location.Val - m_center);

            viewTrafo.Location.Val = m_center + pos;
            viewTrafo.LookAt.Val = m_center;
            if (!FixSkyVector)
                viewTrafo.Sky.Val = viewTrafo.Up.Val;

            m_lastLoc = viewTrafo.Location.Val;
        }
    }
}
