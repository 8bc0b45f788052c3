namespace Jallador.Math
{
    /// <summary>
    /// A convex hull (outward normals) for culling: tests against axis-aligned boxes and transforms.
    /// </summary>
    public struct FastHull3d
    {
        private Hull3d m_hull;

        /// <summary>A hull of count planes, all zero (it intersects everything) until set.</summary>
        public FastHull3d(int count)
        {
            m_hull = new Hull3d { Planes = new Plane3d[count] };
        }

        /// <summary>Wraps a hull (for example a camera's GetHull()).</summary>
        public FastHull3d(Hull3d hull)
        {
            m_hull = hull;
        }

        /// <summary>The hull.</summary>
        public Hull3d Hull { get { return m_hull; } }

        /// <summary>The hull mapped by trafo.Forward (a point p of the hull goes to trafo.Forward.TransformPos(p)).</summary>
        public FastHull3d Transformed(Trafo3d trafo)
        {
            var planes = m_hull.Planes;
            var result = new Plane3d[planes.Length];
            var b = trafo.Backward;
            for (int i = 0; i < planes.Length; i++)
            {
                // homogeneous plane P = (n, -d) maps to transpose(Backward) * P
                var p = new V4d(planes[i].Normal.X, planes[i].Normal.Y, planes[i].Normal.Z, -planes[i].Distance);
                var n = new V3d(b.C0.Dot(p), b.C1.Dot(p), b.C2.Dot(p));
                var s = n.Length;
                if (s > 0) s = 1.0 / s; else s = 1.0;
                result[i] = new Plane3d { Normal = n * s, Distance = -b.C3.Dot(p) * s };
            }
            return new FastHull3d(new Hull3d { Planes = result });
        }

        /// <summary>False only if all corners of the box lie outside one plane.</summary>
        public bool IntersectsAxisAlignedBox(V3d[] corners)
        {
            if (m_hull.Planes == null) return true;
            foreach (var plane in m_hull.Planes)
            {
                bool allOutside = true;
                foreach (var c in corners)
                {
                    if (plane.Height(c) <= 0) { allOutside = false; break; }
                }
                if (allOutside) return false;
            }
            return true;
        }
    }
}
