namespace Jallador.Math
{
    /// <summary>
    /// A plane: the points p with Normal · p = Distance.
    /// </summary>
    public struct Plane3d
    {
        /// <summary>Normal (pointing to the positive side).</summary>
        public V3d Normal;

        /// <summary>Normal · p for the points p of the plane.</summary>
        public double Distance;

        /// <summary>The plane with the given normal through point.</summary>
        public Plane3d(V3d normal, V3d point)
        {
            Normal = normal;
            // Normal need not be unit: normal (0,0,2) through (0,0,1) gives Distance 2, and
            // Height((0,0,3)) is 4, not 2.
            Distance = normal.Dot(point);
        }

        /// <summary>Signed height of p above the plane (in units of |Normal|).</summary>
        public double Height(V3d p) { return Normal.Dot(p) - Distance; }
    }
}
