using System;

namespace Jallador.Math
{
    /// <summary>
    /// A 4x4 matrix of doubles; Mrc is row r, column c. Vectors are columns: M * v.
    /// </summary>
    public struct M44d
    {
        /// <summary>Elements.</summary>
        public double M00, M01, M02, M03, M10, M11, M12, M13, M20, M21, M22, M23, M30, M31, M32, M33;

        /// <summary>Creates a matrix from its columns.</summary>
        public M44d(V4d c0, V4d c1, V4d c2, V4d c3)
        {
            // The arguments are columns, so c1.X lands in M01, not M10; passing rows here
            // transposes the matrix.
            M00 = c0.X; M01 = c1.X; M02 = c2.X; M03 = c3.X;
            M10 = c0.Y; M11 = c1.Y; M12 = c2.Y; M13 = c3.Y;
            M20 = c0.Z; M21 = c1.Z; M22 = c2.Z; M23 = c3.Z;
            M30 = c0.W; M31 = c1.W; M32 = c2.W; M33 = c3.W;
        }

        /// <summary>The identity matrix.</summary>
        public static readonly M44d Identity = new M44d(new V4d(1, 0, 0, 0), new V4d(0, 1, 0, 0), new V4d(0, 0, 1, 0), new V4d(0, 0, 0, 1));

        #region Columns

        /// <summary>Column 0.</summary>
        public V4d C0 { get { return new V4d(M00, M10, M20, M30); } }

        /// <summary>Column 1.</summary>
        public V4d C1 { get { return new V4d(M01, M11, M21, M31); } }

        /// <summary>Column 2.</summary>
        public V4d C2 { get { return new V4d(M02, M12, M22, M32); } }

        /// <summary>Column 3.</summary>
        public V4d C3 { get { return new V4d(M03, M13, M23, M33); } }

        /// <summary>Column i (0..3).</summary>
        public V4d Column(int i)
        {
            switch (i)
            {
                case 0: return C0;
                case 1: return C1;
                case 2: return C2;
                case 3: return C3;
                // Only 0 to 3 name columns; any other index throws.
                default: throw new ArgumentOutOfRangeException("i");
            }
        }

        #endregion

        #region Transformation

        /// <summary>Transforms the point p (w = 1), without a perspective division.</summary>
        public V3d TransformPos(V3d p)
        {
            // Adds column 3, the translation, and ignores row 3, so a projective matrix gives an
            // undivided result.
            return TransformDir(p) + C3.XYZ;
        }

        /// <summary>Transforms the direction d (w = 0).</summary>
        public V3d TransformDir(V3d d)
        {
            return new V3d(M00 * d.X + M01 * d.Y + M02 * d.Z,
                           M10 * d.X + M11 * d.Y + M12 * d.Z,
                           M20 * d.X + M21 * d.Y + M22 * d.Z);
        }

        /// <summary>The rotation about axis (need not be unit length) by angle radians, right-handed.</summary>
        public static M44d Rotation(V3d axis, double angle)
        {
            var r = (M33d)new Rot3d(axis, angle);
            // Each V4d is a column of r, so the upper 3x3 block equals r and the translation is
            // zero.
            return new M44d(new V4d(r.M00, r.M10, r.M20, 0), new V4d(r.M01, r.M11, r.M21, 0), new V4d(r.M02, r.M12, r.M22, 0), new V4d(0, 0, 0, 1));
        }

        /// <summary>Matrix product: (a * b) * v = a * (b * v).</summary>
        public static M44d operator *(M44d a, M44d b)
        {
            // The rows of a are gathered once so that every column of b reuses them.
            V4d r0 = new V4d(a.M00, a.M01, a.M02, a.M03), r1 = new V4d(a.M10, a.M11, a.M12, a.M13),
                r2 = new V4d(a.M20, a.M21, a.M22, a.M23), r3 = new V4d(a.M30, a.M31, a.M32, a.M33);
            // Each result column is the rows of a dotted with one column of b.
            Func<V4d, V4d> col = c => new V4d(r0.Dot(c), r1.Dot(c), r2.Dot(c), r3.Dot(c));
            return new M44d(col(b.C0), col(b.C1), col(b.C2), col(b.C3));
        }

        #endregion
    }
}
