namespace Jallador.Math
{
    /// <summary>
    /// A 3D vector of floats (vertex data).
    /// </summary>
    public struct V3f
    {
        /// <summary>Coordinates.</summary>
        public float X, Y, Z;

        /// <summary>Creates a vector from its coordinates.</summary>
        public V3f(float x, float y, float z)
        {
            // Widening to V3d is exact, but a V3d to V3f to V3d round trip may lose digits.
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>Converts to doubles.</summary>
        public static explicit operator V3d(V3f v) { return new V3d(v.X, v.Y, v.Z); }
    }
}
