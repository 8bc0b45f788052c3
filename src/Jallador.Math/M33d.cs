using System;

namespace Jallador.Math
{
    /// <summary>
    /// A 3x3 matrix of doubles; Mrc is row r, column c. Vectors are columns: M * v.
    /// </summary>
    public struct M33d
    {
        /// <summary>Elements.</summary>
        public double M00, M01, M02, M10, M11, M12, M20, M21, M22;

        /// <summary>Creates a matrix from its elements, row by row.</summary>
        public M33d(double m00, double m01, double m02, double m10, double m11, double m12, double m20, double m21, double m22)
        {
            M00 = m00; M01 = m01; M02 = m02;
            M10 = m10; M11 = m11; M12 = m12;
            M20 = m20; M21 = m21; M22 = m22;
        }

        /// <summary>Matrix product: (a * b) * v = a * (b * v).</summary>
        public static M33d operator *(M33d a, M33d b)
        {
            // Entry rc is row r of a dotted with column c of b; for example, M01 takes a's row 0
            // and b's column 1.
            return new M33d(
                a.M00 * b.M00 + a.M01 * b.M10 + a.M02 * b.M20, a.M00 * b.M01 + a.M01 * b.M11 + a.M02 * b.M21, a.M00 * b.M02 + a.M01 * b.M12 + a.M02 * b.M22,
                a.M10 * b.M00 + a.M11 * b.M10 + a.M12 * b.M20, a.M10 * b.M01 + a.M11 * b.M11 + a.M12 * b.M21, a.M10 * b.M02 + a.M11 * b.M12 + a.M12 * b.M22,
                a.M20 * b.M00 + a.M21 * b.M10 + a.M22 * b.M20, a.M20 * b.M01 + a.M21 * b.M11 + a.M22 * b.M21, a.M20 * b.M02 + a.M21 * b.M12 + a.M22 * b.M22);
        }

        /// <summary>m * v.</summary>
        public static V3d Transform(M33d m, V3d v)
        {
            // Each output coordinate is one row of m dotted with v.
            return new V3d(m.M00 * v.X + m.M01 * v.Y + m.M02 * v.Z,
                           m.M10 * v.X + m.M11 * v.Y + m.M12 * v.Z,
                           m.M20 * v.X + m.M21 * v.Y + m.M22 * v.Z);
        }

        #region Text

        /// <summary>"[[m00, m01, m02], [m10, ...], [m20, ...]]", read back by <see cref="Parse"/>.</summary>
        public override string ToString()
        {
            // Rows are formatted first and then nested as the outer list, so the text is
            // row-major.
            return Fun.Format(Fun.Format(M00, M01, M02), Fun.Format(M10, M11, M12), Fun.Format(M20, M21, M22));
        }

        /// <summary>Reads the text of <see cref="ToString"/> (nine numbers, row by row).</summary>
        public static M33d Parse(string s)
        {
            // The nine numbers are taken in row order, matching ToString, so each row comes back
            // in its place.
            var v = Fun.ParseList(s, null, 9);
            return new M33d(v[0], v[1], v[2], v[3], v[4], v[5], v[6], v[7], v[8]);
        }

        #endregion
    }
}
