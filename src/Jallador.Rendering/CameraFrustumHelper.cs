/*
 * Models a camera's view volume as a frustum for culling and bounds tests, reading the apex and
 * axes from a ControllableViewTrafo and the distances and sizes from an ICamera on every call.
 * Nothing is cached, so normals, corners and the bounding box always reflect the current view and
 * camera values. Perspective cameras get side planes that tilt through the apex. Other cameras are
 * treated as orthographic, with axis-parallel sides. Corners come out in a fixed order that the
 * bounding box and callers rely on.
 */
using Jallador.Math;
using System;

namespace Jallador.Rendering
{
    public class CameraFrustumHelper : IFrustum3d, IBoundingBox3d
    {

        #region Constructors

        public CameraFrustumHelper(Trafo3d trafo, ICamera camera)
            : this(new ControllableViewTrafo(trafo), camera)
        { }

        /// <summary>
        /// Stores the references as given, so later changes made through this view trafo or camera
        /// appear in every later query.
        /// </summary>
        public CameraFrustumHelper(ControllableViewTrafo viewTrafo, ICamera camera)
        {
            m_viewTrafo = viewTrafo;
            m_camera = camera;
        }

        #endregion

        #region IFrustum3d Members

        /// <summary>
        /// The apex is the viewer's position, and the axis is the normalized viewing direction
        /// taken from the view trafo.
        /// </summary>
        public V3d Apex
        {
            get { return m_viewTrafo.Location.Val; }
        }

        public V3d Axis
        {
            get { return m_viewTrafo.Forward.Val; }
        }

        /// <summary>
        /// Both plane distances are measured along Axis from the apex, and they are read live from
        /// the camera's values.
        /// </summary>
        public double NearPlaneDist
        {
            get { return m_camera.NearDistance.Val; }
        }

        public double FarPlaneDist
        {
            get { return m_camera.FarDistance.Val; }
        }

        /// <summary>
        /// Only PerspectiveCamera gets tilted side planes; any other camera type falls through to
        /// the axis-aligned orthographic normals.
        /// </summary>
        public V3d GetNormal(FrustumSide side)
        {
            if (m_camera is PerspectiveCamera)
                return GetNormalPerspective(side, m_camera as PerspectiveCamera);
            else
                return GetNormalOrtho(side);
        }

        public V3d[] GetCorners()
        {
            if (m_camera is PerspectiveCamera)
                return GetCornersPerspective(m_camera as PerspectiveCamera);
            else
                return GetCornersOrtho(m_camera as OrthoCamera);
        }

        #endregion

        #region IBoundingBox3d Members

        /// <summary>
        /// Starts from Box3d.Invalid and grows it by each of the eight corners, so the result is
        /// the tightest axis-aligned world box around the frustum. It is rebuilt on every read.
        /// </summary>
        public Box3d BoundingBox3d
        {
            get
            {
                Box3d bb = Box3d.Invalid;
                foreach (var corner in GetCorners())
                    bb.ExtendBy(corner);
                return bb;
            }
        }

        #endregion

        #region Perspective

        /// <summary>
        /// Each side normal is the normalized cross product of that side's edge direction (up or
        /// right) with the vector from the apex to the middle of that edge on the near plane. The
        /// result is therefore perpendicular to the side plane that passes through the apex.
        /// </summary>
        private V3d GetNormalPerspective(FrustumSide side, PerspectiveCamera cam)
        {
            switch (side)
            {
                case FrustumSide.Back:
                    return -m_viewTrafo.Forward.Val;

                case FrustumSide.Front:
                    return m_viewTrafo.Forward.Val;

                case FrustumSide.Left:
                    // Example with the default view basis (forward (0,0,1), right (-1,0,0), up
                    // (0,1,0)), near distance 1 and NearWidth 2: Cross((0,1,0), (1,0,1)) =
                    // (1,0,-1), normalized to about (0.707,0,-0.707).
                    return V3d.Cross(m_viewTrafo.Up.Val, m_viewTrafo.Forward.Val * m_camera.NearDistance.Val - cam.NearWidth * 0.5 * m_viewTrafo.Right.Val).Normalized;

                case FrustumSide.Right:
                    return V3d.Cross(m_viewTrafo.Forward.Val * m_camera.NearDistance.Val + cam.NearWidth * 0.5 * m_viewTrafo.Right.Val, m_viewTrafo.Up.Val).Normalized;
                
                case FrustumSide.Bottom:
                    return V3d.Cross(m_viewTrafo.Forward.Val * m_camera.NearDistance.Val - cam.NearHeight * 0.5 * m_viewTrafo.Up.Val, m_viewTrafo.Right.Val).Normalized;
                    
                case FrustumSide.Top:
                    return V3d.Cross(m_viewTrafo.Right.Val, m_viewTrafo.Forward.Val * m_camera.NearDistance.Val + cam.NearHeight * 0.5 * m_viewTrafo.Up.Val).Normalized;

                default:
                    // Any FrustumSide value outside the six handled cases is rejected.
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Returns the near-plane rectangle in slots 0–3 and the far-plane rectangle in slots 4–7.
        /// Each rectangle runs lower-left, lower-right, upper-right, upper-left, so index i and i+4
        /// lie on the same edge ray from the apex.
        /// </summary>
        private V3d[] GetCornersPerspective(PerspectiveCamera cam)
        {
            V3d[] corners = new V3d[8];

            V3d loc = m_viewTrafo.Location.Val;
            V3d forward = m_viewTrafo.Forward.Val;
            V3d right = m_viewTrafo.Right.Val;
            V3d up = m_viewTrafo.Up.Val;

            double nearDist = m_camera.NearDistance.Val;
            double farDist = m_camera.FarDistance.Val;

            double halfNearWidth = cam.NearWidth * 0.5;
            double halfNearHeight = cam.NearHeight * 0.5;

            // Example with location 0, forward (0,0,1), right (-1,0,0), up (0,1,0), near 1,
            // NearWidth 2 and NearHeight 1: nearCenter (0,0,1), dh (-1,0,0), dv (0,0.5,0). This
            // gives corners (1,-0.5,1), (-1,-0.5,1), (-1,0.5,1) and (1,0.5,1).
            V3d nearCenter = loc + forward * nearDist;
            V3d dh = right * halfNearWidth;
            V3d dv = up * halfNearHeight;
            corners[0] = nearCenter - dh - dv; //LowerLeft
            corners[1] = corners[0] + dh * 2; //LowerRight
            corners[2] = corners[1] + dv * 2; //UpperRight
            corners[3] = corners[2] - dh * 2; //UpperLeft

            // The far rectangle uses the camera's own far extents instead of scaling the near
            // ones, so it relies on FarWidth/FarHeight matching the near size and the distance
            // ratio.
            double halfFarWidth = cam.FarWidth * 0.5;
            double halfFarHeight = cam.FarHeight * 0.5;

            V3d farCenter = loc + forward * farDist;
            V3d dh2 = right * halfFarWidth;
            V3d dv2 = up * halfFarHeight;
            corners[4] = farCenter - dh2 - dv2; //LowerLeft
            corners[5] = corners[4] + dh2 * 2; //LowerRight
            corners[6] = corners[5] + dv2 * 2; //UpperRight
            corners[7] = corners[6] - dh2 * 2; //UpperLeft

            return corners;
        }

        #endregion

        #region Orthogonal

        /// <summary>
        /// In an orthographic volume the sides run parallel to the axis, so each normal is simply a
        /// signed view vector: Right and Up for their own sides, and their negations for Left and
        /// Bottom.
        /// </summary>
        public V3d GetNormalOrtho(FrustumSide side)
        {
            switch (side)
            {
                case FrustumSide.Back:
                    return -m_viewTrafo.Forward.Val;

                case FrustumSide.Front:
                    return m_viewTrafo.Forward.Val;

                case FrustumSide.Left:
                    return -m_viewTrafo.Right.Val;

                case FrustumSide.Right:
                    return m_viewTrafo.Right.Val;

                case FrustumSide.Bottom:
                    return -m_viewTrafo.Up.Val;

                case FrustumSide.Top:
                    return m_viewTrafo.Up.Val;

                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Uses the same corner order as the perspective case. The half extents come from Width and
        /// Height and are identical at both distances, so the eight corners form a box.
        /// </summary>
        public V3d[] GetCornersOrtho(OrthoCamera cam)
        {
            V3d[] corners = new V3d[8];

            V3d loc = m_viewTrafo.Location.Val;
            V3d forward = m_viewTrafo.Forward.Val;
            V3d right = m_viewTrafo.Right.Val;
            V3d up = m_viewTrafo.Up.Val;

            // The distances are read from the cam argument, which is the same object as m_camera
            // when reached through GetCorners.
            double nearDist = cam.NearDistance.Val;
            double farDist = cam.FarDistance.Val;

            V3d nearCenter = loc + forward * nearDist;
            V3d farCenter = loc + forward * farDist;

            V3d dh = right * cam.Width.Val * 0.5;
            V3d dv = up * cam.Height.Val * 0.5;

            corners[0] = nearCenter - dh - dv;
            corners[1] = corners[0] + dh * 2;
            corners[2] = corners[1] + dv * 2;
            corners[3] = corners[2] - dh * 2;

            corners[4] = farCenter - dh - dv;
            corners[5] = corners[4] + dh * 2;
            corners[6] = corners[5] + dv * 2;
            corners[7] = corners[6] - dh * 2;

            return corners;
        }

        #endregion

        #region Members

        /// <summary>
        /// Shared by every query: the view trafo supplies position and axes, and the camera
        /// supplies distances and plane sizes.
        /// </summary>
        private ControllableViewTrafo m_viewTrafo;
        private ICamera m_camera; 

        #endregion
    }
}
