/*
 * Caches a clipping hull, a location and two near-plane scale factors in the frame of an
 * accumulated transform, and moves them to a new frame only when read. Transformed copies the
 * struct and records a target transform and stack depth without computing anything. The getters
 * call ForceUpdate only when the current stack depth differs from the last applied one.
 * ForceUpdate maps the cached values by the difference between the two transforms, then marks the
 * current state as applied. Because this is a struct, that update is written into whichever copy
 * the getter runs on.
 */
using Jallador.Math;

namespace Jallador.Rendering
{
    public struct ClippingInfo
    {
        /// <summary>
        /// False only for the count constructor, true for the full constructor, and copied by the
        /// copy constructor.
        /// </summary>
        public readonly bool IsValid;

        /// <summary>
        /// Plane count: the constructor argument, or the plane count of the given hull.
        /// </summary>
        private int m_count;

        private FastHull3d m_fastHull;

        private V3d m_location;

        private double m_pixelsPerUnitOnNearPlane;
        private double m_unitsPerPixelOnNearPlane;

        private Trafo3d m_currentAccTrafo;
        private Trafo3d m_lastUpdatedAccTrafo;

        private int m_currentStackDepth;
        private int m_lastUpdatedStackDepth;

        public FastHull3d FastHull
        {
            get
            {
                // force update fasthull in local coords
                if (m_currentStackDepth != m_lastUpdatedStackDepth) ForceUpdate();

                return m_fastHull;
            }
        }

        public V3d Location
        {
            get
            {
                // force update location in local coords
                if (m_currentStackDepth != m_lastUpdatedStackDepth) ForceUpdate();

                return m_location;
            }
        }

        public double PixelsPerUnitOnNearPlane
        {
            get
            {
                // force update PixelsPerUnitOnNearPlane
                if (m_currentStackDepth != m_lastUpdatedStackDepth) ForceUpdate();

                return m_pixelsPerUnitOnNearPlane;
            }
            // Stores the value as is, in the frame last applied, without triggering an update.
            set
            {
                m_pixelsPerUnitOnNearPlane = value;
            }
        }

        public double UnitsPerPixelOnNearPlane
        {
            get
            {
                // force update UnitsPerPixelOnNearPlane
                if (m_currentStackDepth != m_lastUpdatedStackDepth) ForceUpdate();

                return m_unitsPerPixelOnNearPlane;
            }
            set
            {
                m_unitsPerPixelOnNearPlane = value;
            }
        }

        /// <summary>
        /// Placeholder state: an empty hull with count planes, identity transforms, zero scales and
        /// nothing pending.
        /// </summary>
        public ClippingInfo(int count)
        {
            m_count = count;
            m_fastHull = new FastHull3d(count);
            m_location = V3d.Zero;
            m_pixelsPerUnitOnNearPlane = 0.0;
            m_unitsPerPixelOnNearPlane = 0.0;
            m_currentAccTrafo = Trafo3d.Identity;
            m_lastUpdatedAccTrafo = Trafo3d.Identity;
            m_currentStackDepth = 0;
            m_lastUpdatedStackDepth = 0;
            IsValid = false;
        }

        /// <summary>
        /// Current and last-applied transform and depth start equal, so no update is pending until
        /// Transformed is called.
        /// </summary>
        public ClippingInfo(FastHull3d fastHull, V3d location, double pixelsPerUnitOnNear, double unitsPerPixelOnNear, Trafo3d accTrafo, int trafoStackDepth)
        {
            m_count = fastHull.Hull.Planes.Length;
            m_fastHull = fastHull;
            m_location = location;
            m_pixelsPerUnitOnNearPlane = pixelsPerUnitOnNear;
            m_unitsPerPixelOnNearPlane = unitsPerPixelOnNear;
            m_currentAccTrafo = accTrafo;
            m_lastUpdatedAccTrafo = accTrafo;
            m_currentStackDepth = trafoStackDepth;
            m_lastUpdatedStackDepth = trafoStackDepth;
            IsValid = true;
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        public ClippingInfo(ClippingInfo other)
        {
            m_count = other.m_count;
            m_fastHull = other.m_fastHull;
            m_location = other.m_location;
            m_pixelsPerUnitOnNearPlane = other.m_pixelsPerUnitOnNearPlane;
            m_unitsPerPixelOnNearPlane = other.m_unitsPerPixelOnNearPlane;
            m_currentAccTrafo = other.m_currentAccTrafo;
            m_lastUpdatedAccTrafo = other.m_lastUpdatedAccTrafo;
            m_currentStackDepth = other.m_currentStackDepth;
            m_lastUpdatedStackDepth = other.m_lastUpdatedStackDepth;
            IsValid = other.IsValid;
        }

        public ClippingInfo Transformed(Trafo3d accTrafo, int stackDepth)
        {
            // The last-applied values are kept, so a differing stackDepth makes the next getter
            // call ForceUpdate.
            return new ClippingInfo(this) { m_currentAccTrafo = accTrafo, m_currentStackDepth = stackDepth };
        }

        public void ForceUpdate()
        {
            // Regarding non-invertible matrices, see "// WARNING" messages in FastHull3d.Transformed(Trafo3d trafo) and FastHullInChunk.ctor
            var deltaCumulativeTrafo = m_currentAccTrafo * m_lastUpdatedAccTrafo.Inverse;
            var trafo = deltaCumulativeTrafo.Backward;
            // Example: if Backward scales x and y by 2 and z by 1, the determinant is 4 and level
            // is 2. PixelsPerUnit then halves and UnitsPerPixel doubles.
            var level = trafo.C0.XYZ.Cross(trafo.C1.XYZ).Dot(trafo.C2.XYZ).Abs().Sqrt();       // mat.det.abs.sqrt
            // The hull is passed the inverted delta, while the location uses the delta's Backward
            // matrix directly.
            m_fastHull = m_fastHull.Transformed(deltaCumulativeTrafo.Inverse);
            m_location = trafo.TransformPos(m_location);
            m_pixelsPerUnitOnNearPlane = m_pixelsPerUnitOnNearPlane / level;
            m_unitsPerPixelOnNearPlane = m_unitsPerPixelOnNearPlane * level;
            // Recording the current state as applied turns later getter checks into no-ops until
            // another depth arrives.
            m_lastUpdatedStackDepth = m_currentStackDepth;
            m_lastUpdatedAccTrafo = m_currentAccTrafo;
        }
    }
}
