using Jallador.Math;

namespace Jallador.Rendering
{
    /// <summary>
    /// m_fovInRadians always describes the full unit window. Window picks a sub-rectangle, and the
    /// non-"FullWindow" field-of-view properties are measured over that sub-rectangle only.
    /// </summary>
    public class PerspectiveCamera : StandardCamera
    {
        // the horizontal full window FOV
        private double m_fovInRadians;
        private Box2d m_window;

        // the width and height of the transformed camera view at the specified distances (not TAN FOV!)
        private double m_nearWidth;
        /// <summary>
        /// These are full-window extents, independent of Window. The public NearWidth and FarWidth
        /// scale them by the window size.
        /// </summary>
        private double m_farWidth;

        public PerspectiveCamera(double horizontalFieldOfViewInRadians, double nearDistance, double farDistance, double aspectRatio, IRenderer renderer)
            : this(horizontalFieldOfViewInRadians, Box2d.Unit, nearDistance, farDistance, aspectRatio, renderer)
        { }

        public PerspectiveCamera(double horizontalFieldOfViewInRadians, Box2d window, double nearDistance, double farDistance, double aspectRatio, IRenderer renderer)
            : base(nearDistance, farDistance, aspectRatio, renderer)
        {
            m_fovInRadians = horizontalFieldOfViewInRadians;
            m_window = window.IsInvalid ? Box2d.Unit : window;

            // The widths must be set before UpdateCameraProjection, because
            // CalculateProjectionTransform reads m_nearWidth.
            UpdateNearWidth();
            UpdateFarWidth();
            UpdateCameraProjection();

            m_nearDistance.AfterSet += (sender, e) =>
                {
                    UpdateNearWidth();
                    UpdateCameraProjection();
                };

            m_farDistance.AfterSet += (sender, e) =>
                {
                    UpdateFarWidth();
                    UpdateCameraProjection();
                };
        }

        public override ICamera Clone()
        {
            return new PerspectiveCamera(
                                        FullWindowHorizontalFieldOfViewInRadians, 
                                        Window, 
                                        NearDistance.Val,
                                        FarDistance.Val,
                                        AspectRatio.Val,
                                        Renderer);
        }



        public double HorizontalFieldOfViewInRadians
        {
            get
            {
                // FOV1 is between center and min
                // FOV2 is between is between center and max
                // FOV is the difference between FOV1 and FOV2

                var fullTan = m_nearDistance.Val / m_nearWidth;
                
                // resulting FOV can be regarded as X component of angle between hull normals and camera dir
                // we dont need to rescale

                var fov1 = Fun.Atan2(0.5 - m_window.Min.X, fullTan);
                var fov2 = Fun.Atan2(0.5 - m_window.Max.X, fullTan);

                return fov1 - fov2;
            }

            set
            {
                // The window-relative angle is converted to the full-window angle before the
                // widths are recomputed.
                m_fovInRadians = FullWindowFieldOfView(value, m_window.Min.X, m_window.Max.X);
                UpdateNearWidth();
                UpdateFarWidth();
                UpdateCameraProjection();
            }
        }

        public double FullWindowHorizontalFieldOfViewInRadians
        {
            get
            {
                return m_fovInRadians;
            }
            set
            {
                m_fovInRadians = value;
                UpdateNearWidth();
                UpdateFarWidth();
                UpdateCameraProjection();
            }
        }

        public double FullWindowVerticalFieldOfViewInRadians
        {
            get
            {
                // For example, a 90° horizontal FOV with aspect 2 gives fullTan 1, so the vertical
                // FOV is 2·atan(0.5) ≈ 53.1°.
                var fullTan = m_nearDistance.Val / m_nearWidth * m_aspectRatio.Val;

                return 2.0 * Fun.Atan2(0.5, fullTan);
            }

            set
            {
                // Uses tan(h/2) = tan(v/2) · aspect, since the vertical extent is the horizontal
                // extent divided by aspect.
                FullWindowHorizontalFieldOfViewInRadians =
                    2.0 * Fun.Atan(Fun.Tan(value / 2.0) * m_aspectRatio.Val);
            }
        }

        public Box2d Window
        {
            get { return m_window; }
            set
            {
                // The widths are left alone because they do not depend on Window; only the
                // window-relative FOV and the projection change.
                m_window = value;
                UpdateCameraProjection();
            }
        }

        public double VerticalFieldOfViewInRadians
        {
            get
            {
                // FOV1 is between center and min
                // FOV2 is between is between center and max
                // FOV is the difference between FOV1 and FOV2

                var fullTan = m_nearDistance.Val / m_nearWidth * m_aspectRatio.Val;
                var fov1 = Fun.Atan2(0.5 - m_window.Min.Y, fullTan);
                var fov2 = Fun.Atan2(0.5 - m_window.Max.Y, fullTan);

                return fov1 - fov2;
            }

            set
            {
                FullWindowVerticalFieldOfViewInRadians =
                    FullWindowFieldOfView(value, m_window.Min.Y, m_window.Max.Y);
            }
        }

        // the full window FOV whose part between min and max (window coords) spans windowFov:
        // the inverse of the getters' fov1 - fov2, with u = tan(windowFov / 2) and t = 2 * tan(full FOV / 2)
        private static double FullWindowFieldOfView(double windowFov, double min, double max)
        {
            var u = Fun.Tan(windowFov * 0.5);
            var size = max - min;
            // For the unit window (min 0, max 1), this reduces to t = 2u, so the full FOV equals
            // windowFov.
            var t = 4.0 * u / (size * (1.0 - u * u) + (size * size * (1.0 - u * u) * (1.0 - u * u) - 16.0 * u * u * (0.5 - min) * (0.5 - max)).Sqrt());
            return 2.0 * Fun.Atan(t * 0.5);
        }

        /// <summary>
        /// For example, m_nearWidth 2 with window width 0.5 gives 1.
        /// </summary>
        public double NearWidth { get { return m_nearWidth * m_window.SizeX; } }

        private void UpdateNearWidth()
        {
            m_nearWidth = 2.0 * m_nearDistance.Val * Fun.Tan(m_fovInRadians * 0.5);
        }

        public double NearHeight { get { return (m_nearWidth / m_aspectRatio.Val) * m_window.SizeY; } }

        public double FarWidth { get { return m_farWidth * m_window.SizeX; } }

        private void UpdateFarWidth()
        {
            m_farWidth = 2.0 * m_farDistance.Val * Fun.Tan(m_fovInRadians * 0.5);
        }

        public double FarHeight { get { return (m_farWidth / m_aspectRatio.Val) * m_window.SizeY; } }

        public override Ray3d CalculatePickRay(V2d pixelCoords, V2i windowSize)
        {
            // get point on near plane and: origin + (point - origin).Normalized == local.dir.Normalized
            var pointOnNearPlane = CalculatePointOnNearPlane(pixelCoords, windowSize);

            // center in local coords
            var localOrigin = m_viewTrafo.Backward.Column(3).XYZ;

            // local dir without normalization
            var localDir =  pointOnNearPlane - localOrigin;

            // The ray starts at the camera position, which is the translation column of the
            // inverse view transform, and passes through the near-plane point.
            return new Ray3d(localOrigin, localDir.Normalized);
        }

        public override V3d CalculatePointOnNearPlane(V2d pixelCoords, V2i windowSize)
        {
            // use window coords (between 0 and 1)
            V2d windowCoords = pixelCoords / ((V2d)windowSize);

            // Y is mirrored against the window because pixel row 0 is at the top.
            windowCoords = new V2d(m_window.Min.X + m_window.Size.X * windowCoords.X, 1.0 - m_window.Max.Y + m_window.Size.Y * windowCoords.Y);

            // calculate pixel coords on near plane (view coords)
            double halfHorizontalFov = Fun.Tan(m_fovInRadians * 0.5);
            double halfVerticalFov = halfHorizontalFov / m_aspectRatio.Val;

            // The point is built on a plane at distance 1 and then scaled by the near distance,
            // which keeps it on the same ray through the camera.
            var viewCoordsOnNear = new V3d
            (
                        2 * halfHorizontalFov * windowCoords.X - halfHorizontalFov,
                        halfVerticalFov - 2 * halfVerticalFov * windowCoords.Y,
                        1
            );

            // transform point from view to world space and multiply with the distance (viewSpace is unit space)
            return m_viewTrafo.Backward.TransformPos(viewCoordsOnNear * m_nearDistance.Val);
        }

        protected override void CalculateProjectionTransform(ref M44d m)
        {
            var w = m_nearWidth;
            var h = m_nearWidth / m_aspectRatio.Val;

            // The unit window gives ±w/2. For example, w = 2 with window X from 0.5 to 1 gives
            // left 0 and right 1, an off-center frustum.
            double left = (m_window.Min.X - 0.5) * w;
            double right = (m_window.Max.X - 0.5) * w;
            double bottom = (m_window.Min.Y - 0.5) * h;
            double top = (m_window.Max.Y - 0.5) * h;

            m = Renderer.CreatePerspectiveProjection(left, right, bottom, top, m_nearDistance.Val, m_farDistance.Val, false);
        }
    }
}
