/*
 * Orbits the camera around a center point: horizontal input rotates around UpVector, vertical
 * input around the camera's right axis. The camera is then placed at its former signed distance
 * from the center along the new forward direction. With MoveCenterAlongWithCamera set, any change
 * of camera location since the previous call is first added to the center, so the orbit travels
 * with the camera. m_lastLoc holds the location after the previous call.
 */
using System;
using Jallador.Math;

namespace Jallador.Rendering
{
    public class ControllerActionMayaRollingBall : IControllerAction
    {
        public double Factor { get; set; }
        public bool MoveCenterAlongWithCamera { get; set; }
        public bool IgnoreDepthMovementWhenMovingCenterAlongWithCamera { get; set; }
        public V3d UpVector { get; set; }
        public Func<bool> IsActiveFunc { get; set; }
        public bool LockYRotation { get; set; }

        public ControllerActionMayaRollingBall(V3d center, double factor)
        {
            this.m_center = center;
            this.Factor = factor;
            this.MoveCenterAlongWithCamera = true;
            this.IgnoreDepthMovementWhenMovingCenterAlongWithCamera = true;
            this.UpVector = V3d.ZAxis;
        }

        private V3d m_center = V3d.Zero;
        /// <summary>
        /// Sets a new center.
        /// </summary>
        public V3d Center 
        {
            get { return m_center; }
            set
            {
                // A NaN in any component replaces the whole center with the origin.
                if (Double.IsNaN(value.X) || Double.IsNaN(value.Y) || Double.IsNaN(value.Z))
                {
                    value = V3d.Zero;
                }

                // Clearing the remembered location keeps the next Perform from shifting the new
                // center by movement measured against the old one.
                m_lastLoc = null;

                m_center = value;
                if (OnCenterChanged != null) { OnCenterChanged(this, EventArgs.Empty); }
            } 
        }
        public event EventHandler OnCenterChanged;

        private V3d? m_lastLoc = null;

        public void SetLocation(V3d location) 
        { 
            m_lastLoc = location;
        }

        public void Perform(ControllableViewTrafo viewTrafo, ControllerState state)
        {
            // if we have an IsActiveFunction and the return value is false 
            // just return because the action is deactivated currently
            if (IsActiveFunc != null && !IsActiveFunc()) { return; }

            if (m_lastLoc != null && MoveCenterAlongWithCamera)
            {
                var tt = viewTrafo.Location.Val - m_lastLoc.Value;
                if (IgnoreDepthMovementWhenMovingCenterAlongWithCamera)
                {
                    var b = viewTrafo.Trafo.Backward;
                    var f = viewTrafo.Trafo.Forward;
                    var d = f.TransformDir(tt);
                    // Transforms the displacement by the view trafo, drops its third component and
                    // maps it back, so only the part in the view's X/Y plane moves the center.
                    tt = b.TransformDir(d.XYO);
                }
                m_center = m_center + tt;
                if (OnCenterChanged != null) { OnCenterChanged(this, EventArgs.Empty); }
            }


            var roll = -state.DeltaF.X * this.Factor;
            var pitch = -state.DeltaF.Y * this.Factor;

            if (this.LockYRotation)
            {
                pitch = 0.0;
            }

            if (roll == 0.0 && pitch == 0.0)
            {
                // The location is recorded even without rotation, so later moves are measured from
                // here.
                m_lastLoc = viewTrafo.Location.Val;
                return;
            }

            var rollR = new Rot3d(UpVector, roll);
            var pitchR = new Rot3d(viewTrafo.Right.Val, pitch);


            #region Solve rolling ball

            var oldDistance = viewTrafo.Location.Val - m_center;
            // Positive when the center lies in front of the camera; e.g. a camera at (0,-5,0)
            // looking along +Y at the origin gives ball = 5, and the location formula below
            // returns (0,-5,0) for zero rotation.
            var ballSign = Fun.Sign(oldDistance.Dot(-viewTrafo.Forward.Val));
            var ball = oldDistance.Length * ballSign;

            var oldRight = viewTrafo.Right.Val;
            var oldSky = viewTrafo.Up.Val;

            var newRight = rollR.TransformDir(oldRight);


            var global = rollR * pitchR;

            var newSky = global.TransformDir(oldSky);
            var newRSky = newSky.Normalized;
            // Right is only yawed, so forward is rebuilt as the rotated up crossed with that
            // right.
            var newFwd = newRSky.Cross(newRight);
            var newRFwd = newFwd.Normalized;

            #endregion

            viewTrafo.Location.Val = m_center - newRFwd.Normalized * ball;
            viewTrafo.Forward.Val = newRFwd;
            viewTrafo.Sky.Val = newRSky;

            // Removes from Right its component along UpVector (for a unit UpVector) and crosses
            // the result with Forward, so Sky is derived from the up axis again.
            var newSky2 = ((this.UpVector.Cross(viewTrafo.Right.Val)).Cross(this.UpVector));
            viewTrafo.Sky.Val = newSky2.Cross(viewTrafo.Forward.Val).Normalized;
            
            m_lastLoc = viewTrafo.Location.Val;
        }
    }
}
