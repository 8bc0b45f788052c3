namespace Jallador.Math
{
    /// <summary>
    /// A convex hull: the intersection of the inner half-spaces of its planes (normals point outward).
    /// </summary>
    public struct Hull3d
    {
        private Plane3d[] m_planes;

        /// <summary>The bounding planes.</summary>
        public Plane3d[] Planes
        {
            // Returns the array itself, so editing its elements changes this hull.
            get { return m_planes; }
            set { m_planes = value; }
        }
    }
}
