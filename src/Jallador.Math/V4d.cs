namespace Jallador.Math
{
    /// <summary>
    /// A 4D vector of doubles (homogeneous coordinates, matrix columns).
    /// </summary>
    public struct V4d
    {
        /// <summary>Coordinates.</summary>
        public double X, Y, Z, W;

        /// <summary>Creates a vector from its coordinates.</summary>
        public V4d(double x, double y, double z, double w)
        {
            // W counts in Dot, so matrix products include the homogeneous row and column.
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        /// <summary>(X, Y, Z).</summary>
        public V3d XYZ { get { return new V3d(X, Y, Z); } }

        /// <summary>Dot product.</summary>
        public double Dot(V4d b) { return X * b.X + Y * b.Y + Z * b.Z + W * b.W; }
    }
}
