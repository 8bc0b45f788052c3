/*
 * Zooms an orthographic camera by changing its width and moving the view location together.
 * Zooming in heads toward a point picked under the cursor, and zooming out heads toward a supplied
 * overview position. A new right-button press captures the start width, start location and both
 * targets. Vertical drag then accumulates into a clamped value, which is squared and interpolated
 * between the start and one target. AnimatedZoom and AnimatedZoomOut capture the same values but
 * enqueue timed camera commands instead.
 */
namespace Jallador.Rendering
{
    using System;
    using Jallador.Math;
    using Jallador.Runtime;
    using static Jallador.Runtime.Kernel;

    public class ControllerActionOrthoZoom : IControllerAction
    {
        double m_factor = 1.0;

        Func<double, double> m_mapping = x => Fun.Pow(x, 2);

        private const double c_internalFactor = 4.0 / 100.0;

        private V2i m_mouseDownPos = V2i.Zero;
        private V3d m_zoomOutPos;
        private V3d m_zoomInPos;
        private V3d m_startPos;
        private double m_startWidth;
        private double m_mouseDelta;
        private double m_zoomInMouseMax;
        private double m_zoomOutMouseMax;
        private double m_zoomInLimitWidth;
        private double m_zoomOutLimitWidth;

        /// <summary>
        /// Supplies the zoom-out width in E0 and the zoom-out location in E1.
        /// </summary>
        private Func<Tup<double, V3d>> m_zoomOutInfoFunc;
        private Func<V2i, V3d> m_zoomInPosFunc;

        private Func<bool> m_isActiveFunc;

        public ControllerActionOrthoZoom(double factor, double zoomInLimitWidth, Func<Tup<double,V3d>> zoomOutInfoFunc, Func<V2i, V3d> zoomInPosFunc)
        {
            m_factor = factor;
            m_zoomInLimitWidth = zoomInLimitWidth;
            m_zoomOutInfoFunc = zoomOutInfoFunc;
            m_zoomInPosFunc = zoomInPosFunc;
        }

        public double Factor { get { return m_factor; } set { m_factor = value; } }
        public Func<bool> IsActiveFunc { get { return m_isActiveFunc; } set { m_isActiveFunc = value; } }

        public void Perform(ControllableViewTrafo viewTrafo, ControllerState state)
        {
            if (m_isActiveFunc != null && !m_isActiveFunc())
                return;

            var cam = (OrthoCamera)state.Camera;

            double vertRange = state.DeltaF.Y;

            // A changed right-button position marks a new drag, so start values and targets are
            // captured once per press. m_mouseDownPos must be stored first because
            // UpdateZoomInOutInfo picks the zoom-in position from it.
            if (m_mouseDownPos != state.RightDownPos)
            {
                m_mouseDownPos = state.RightDownPos;

                UpdateZoomInOutInfo(viewTrafo, state.Camera as OrthoCamera);
            }

            if (vertRange == 0.0)
                return;

            // Drag is scaled by Factor, 0.04 and Sensitivity, then clamped to the one-unit range
            // between the zoom-in and zoom-out ends.
            m_mouseDelta = Fun.Clamp(m_mouseDelta + (vertRange * this.m_factor * c_internalFactor * state.Sensitivity), m_zoomInMouseMax, m_zoomOutMouseMax);

            double width;
            V3d translation;

            double delta = m_mapping(m_mouseDelta - m_zoomInMouseMax);
            double max = m_mapping(0 - m_zoomInMouseMax);

            // Example with zoom-in limit 10, zoom-out limit 110 and start width 60: the drag range
            // is -0.5 to 0.5. At -0.25, delta is 0.0625, max is 0.25 and t is 0.25. At 0, t is 1,
            // which gives the start width and location.
            if (m_mouseDelta < 0)
            {
                if (m_startWidth <= this.m_zoomInLimitWidth)
                    return;

                double t = Fun.IsTiny(max) ? delta : (delta / max);

                width = Fun.Lerp(t, m_zoomInLimitWidth, m_startWidth);
                translation = Fun.Lerp(t, m_zoomInPos, m_startPos);
            }
            else
            {
                if (m_startWidth >= this.m_zoomOutLimitWidth)
                    return;

                // Shifts the square curve so t is 0 at drag 0 and 1 at the zoom-out end. With the
                // numbers above, drag 0.25 gives (0.5625 - 0.25) / 0.75, about 0.42.
                double t = Fun.IsTiny(max) ? delta : ((delta - max) / (1.0 - max));

                width = Fun.Lerp(t, m_startWidth, m_zoomOutLimitWidth);
                translation = Fun.Lerp(t, m_startPos, m_zoomOutPos);
            }
            cam.Width.Val = width;
            viewTrafo.Location.Val = translation;
        }

        public void AnimatedZoomOut(ControllableViewTrafo viewTrafo, OrthoCamera cam, double time)
        {
            this.UpdateZoomInOutInfo(viewTrafo, cam);

            var camCmd = CameraCommandExtensions.AnimateLocationCmd(viewTrafo, this.m_zoomOutPos, time);
            var widthCmd = CameraCommandExtensions.AnimateWidthCmd(cam, this.m_zoomOutLimitWidth, time);

            CQ.Enqueue(camCmd);
            CQ.Enqueue(widthCmd);
        }

        public void AnimatedZoom(ControllableViewTrafo viewTrafo, OrthoCamera cam, double time)
        {
            this.UpdateZoomInOutInfo(viewTrafo, cam);

            V3d endPos; double endWidth;

            // Gives where the current width sits between the limits, from 0 at zoom-in to 1 at
            // zoom-out. Below a third the camera animates out; otherwise it animates in toward the
            // last right-button position. For example, width 30 with limits 10 and 110 gives 0.2,
            // so it zooms out.
            double t = (cam.Width.Val - m_zoomInLimitWidth) / (m_zoomOutLimitWidth - m_zoomInLimitWidth);

            if (t < 0.33)
            {
                endPos = this.m_zoomOutPos;
                endWidth = this.m_zoomOutLimitWidth;
            }
            else
            {
                endPos = this.m_zoomInPosFunc(this.m_mouseDownPos);
                endWidth = this.m_zoomInLimitWidth;
            }

            var camCmd = CameraCommandExtensions.AnimateLocationCmd(viewTrafo, endPos, time);
            var widthCmd = CameraCommandExtensions.AnimateWidthCmd(cam, endWidth, time);

            CQ.Enqueue(camCmd);
            CQ.Enqueue(widthCmd);
        }

        private void UpdateZoomInOutInfo(ControllableViewTrafo viewTrafo, OrthoCamera cam)
        {
            this.m_startWidth = cam.Width.Val;
            this.m_startPos = viewTrafo.Location.Val;

            this.m_zoomInPos = this.m_zoomInPosFunc(this.m_mouseDownPos);

            var tmpInfo = this.m_zoomOutInfoFunc();
            this.m_zoomOutLimitWidth = tmpInfo.E0;
            this.m_zoomOutPos = tmpInfo.E1;

            // Expresses the distance from start to the zoom-in limit in units of the full limit
            // span. The drag value is then 0 at the start, this value at the zoom-in limit and one
            // more at the zoom-out limit.
            this.m_zoomInMouseMax = (m_zoomInLimitWidth - m_startWidth) / (m_zoomOutLimitWidth - this.m_zoomInLimitWidth);
            this.m_zoomOutMouseMax = this.m_zoomInMouseMax + 1.0;

            this.m_mouseDelta = 0.0;
        }
    }
}
