/*
 * Orthographic camera whose width and height are tied by the aspect ratio. A Window rectangle in
 * unit coordinates selects part of the full view. Setting Width recomputes Height and rebuilds the
 * projection. Setting Height recomputes Width, whose handler then rebuilds the projection.
 * Changing near or far distance or the Window also rebuilds the projection. Pick rays start on the
 * near plane at the clicked point and all run along the view direction.
 */
using System;
using Jallador.Math;

namespace Jallador.Rendering
{
    public class OrthoCamera : StandardCamera
    {
        private Box2d m_window;

        public OrthoCamera(double width, double nearDistance, double farDistance, double aspectRatio, IRenderer renderer)
            : this(width, Box2d.Unit, nearDistance, farDistance, aspectRatio, renderer)
        { }

        Value<Double> m_height = new Value<double>();
        Value<Double> m_width = new Value<double>();

        public OrthoCamera(double width, Box2d window, double nearDistance, double farDistance, double aspectRatio, IRenderer renderer)
            : base(nearDistance, farDistance, aspectRatio, renderer)
        {
            // An invalid window falls back to Box2d.Unit, the full view.
            m_window = window.IsInvalid ? Box2d.Unit : window;

            m_width.Val = width;
            // Example: width 8 and aspect 2 give height 4. The handlers are attached only
            // afterwards, so these initial sets trigger none of them.
            m_height.Val = width / m_aspectRatio.Val;

            m_width.AfterSet += (sender, e) =>
            {
                double height = m_width.Val / m_aspectRatio.Val;
                // The inequality guard stops the two handlers from setting each other again once
                // the values agree; a NaN height such as 0/0 is not stored.
                if (m_height.Val != height && !height.IsNaN()) m_height.Val = height;
                UpdateCameraProjection();
            };

            m_height.AfterSet += (sender, e) =>
            {
                // The projection is rebuilt through the Width handler, only when the derived width
                // actually differs.
                double width = m_height.Val * m_aspectRatio.Val;
                if (m_width.Val != width && !width.IsNaN()) m_width.Val = width;
            };

            m_nearDistance.AfterSet += (sender, e) => UpdateCameraProjection();
            m_farDistance.AfterSet += (sender, e) => UpdateCameraProjection();

            UpdateCameraProjection();
        }

        public override ICamera Clone()
        {
            // Rebuilds from width, window, near, far, aspect and renderer; Height is derived again
            // from width.
            return new OrthoCamera(Width.Val, Window, NearDistance.Val, FarDistance.Val, AspectRatio.Val, Renderer);
        }

        public Value<double> Width { get { return m_width; } }
        public Value<double> Height { get { return m_height; } }

        public Box2d Window
        {
            get { return m_window; }
            set { m_window = value; UpdateCameraProjection(); }
        }

        protected override void CalculateProjectionTransform(ref M44d m)
        {
            var h = m_width.Val / m_aspectRatio.Val;

            // Re-syncs height with the current aspect ratio before building the matrix, since no
            // aspect handler is attached here.
            if (m_height.Val != h && !h.IsNaN()) m_height.Val = h;

            var halfWidth = Width.Val * 0.5;
            var halfHeight = Height.Val * 0.5;

            // Example: with Width 10, window X 0..1 gives left -5 and right 5, while window X
            // 0.5..1 gives 0..5, the right half.
            m = Renderer.CreateOrthographicProjection(Width.Val * m_window.Min.X - halfWidth, Width.Val * m_window.Max.X - halfWidth, Height.Val * m_window.Min.Y - halfHeight, Height.Val * m_window.Max.Y - halfHeight, NearDistance.Val, FarDistance.Val, false);
        }

        public override Ray3d CalculatePickRay(V2d pixelCoords, V2i windowSize)
        {
            var pointOnNear = CalculatePointOnNearPlane(pixelCoords, windowSize);

            // Column 2 of Backward is the view z axis in world space, so every pick ray is
            // parallel.
            var direction = m_viewTrafo.Backward.Column(2).XYZ.Normalized;

            return new Ray3d(pointOnNear, direction);
        }

        public override V3d CalculatePointOnNearPlane(V2d pixelCoords, V2i windowSize)
        {
            // use window coords (between 0 and 1)
            var windowCoords = pixelCoords / ((V2d)windowSize);

            // Maps screen 0..1 into the Window's part of the full view, measured from the top; for
            // window Y 0.5..1, screen y 0..1 becomes 0..0.5.
            windowCoords = new V2d(m_window.Min.X + m_window.Size.X * windowCoords.X, 1.0 - m_window.Max.Y + m_window.Size.Y * windowCoords.Y);

            // The minus turns top-down y into view-space up. Example: screen corner (0, 0) with
            // Width 10 and Height 5 gives (-5, 2.5, near).
            var viewCoordsOnNearPlane = new V3d((windowCoords.X - 0.5) * Width.Val, (windowCoords.Y - 0.5) * -Height.Val, m_nearDistance.Val);

            return m_viewTrafo.Backward.TransformPos(viewCoordsOnNearPlane);
        }
    }
}
