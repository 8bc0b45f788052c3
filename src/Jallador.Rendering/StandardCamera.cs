/*
 * Holds the settings shared by cameras whose projection depends on near, far and aspect values,
 * and leaves the projection matrix and pick-ray math to subclasses. The constructor computes the
 * projection once, and after that a change to AspectRatio triggers a recompute through a handler.
 * The view trafo is stored as given, and the position and axis properties read the columns of its
 * Backward matrix on demand.
 */
using System;
using Jallador.Math;

namespace Jallador.Rendering
{
    /// <summary>
    /// Base class for cameras with resizeable canvases where the camera adapts to the canvas size.
    /// </summary>
    public abstract class StandardCamera : ICamera
    {
        /// <summary>
        /// Subclasses write directly into the cached matrix, because the field itself is passed by
        /// reference.
        /// </summary>
        protected abstract void CalculateProjectionTransform(ref M44d m);

        #region Constructors
        protected StandardCamera(double nearDistance, double farDistance, double aspectRatio, IRenderer renderer)
        {
            // A missing renderer is rejected before any value is assigned.
            if (renderer == null)
                throw new NullReferenceException();
            m_nearDistance.Val = nearDistance;
            m_farDistance.Val = farDistance;
            m_aspectRatio.Val = aspectRatio;
            m_renderer = renderer;
            // The projection is computed once the three values are in place. The AspectRatio
            // handler is attached only after that, so the initial assignment does not trigger it;
            // this class subscribes to no other value.
            UpdateCameraProjection();

            m_aspectRatio.AfterSet += (sender, e) =>
            {
                UpdateCameraProjection();
            };
        }

        #endregion
        protected void UpdateCameraProjection()
        {
            CalculateProjectionTransform(ref m_projTrafo);
        }

        #region ICamera Members
        public IRenderer Renderer
        {
            get { return m_renderer; }
        }

        public M44d ProjectionTransform
        {
            get
            {
                return m_projTrafo;
            }
        }

        public Value<double> AspectRatio
        {
            get
            {
                return m_aspectRatio;
            }
        }

        public Value<double> NearDistance
        {
            get
            {
                return m_nearDistance;
            }
        }

        public Value<double> FarDistance
        {
            get
            {
                return m_farDistance;
            }
        }

        public abstract Ray3d CalculatePickRay(V2d pixelCoords, V2i windowSize);

        public abstract V3d CalculatePointOnNearPlane(V2d pixelCoord, V2i windowSize);

        /// <summary>
        /// The setter stores the new trafo and nothing more, so the projection is unaffected and
        /// the derived vectors pick up the change on their next read.
        /// </summary>
        public Trafo3d ViewTrafo
        {
            get
            {
                return m_viewTrafo;
            }
            set
            {
                m_viewTrafo = value;
            }
        }

        /// <summary>
        /// Backward maps camera space to world. Column 0 is right, 1 is up, 2 is forward and 3 is
        /// the position, which is the same layout ControllableViewTrafo reads.
        /// </summary>
        public V3d Location
        {
            get { return ViewTrafo.Backward.C3.XYZ; }
        }
        public V3d Forward
        {
            get { return ViewTrafo.Backward.C2.XYZ; }
        }
        public V3d Right
        {
            get { return ViewTrafo.Backward.C0.XYZ; }
        }
        public V3d Up
        {
            get { return ViewTrafo.Backward.C1.XYZ; }
        }

        #endregion

        private IRenderer m_renderer;
        protected Trafo3d m_viewTrafo;
        private M44d m_projTrafo;

        /// <summary>
        /// These are protected so subclasses can attach their own handlers or read the values
        /// directly when building the projection.
        /// </summary>
        protected Value<double> m_nearDistance = new Value<double>();
        protected Value<double> m_farDistance = new Value<double>();
        protected Value<double> m_aspectRatio = new Value<double>();

        public abstract ICamera Clone();
    }
}
