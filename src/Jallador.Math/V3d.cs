using System;

namespace Jallador.Math
{
    /// <summary>
    /// A 3D vector of doubles.
    /// </summary>
    public struct V3d : IEquatable<V3d>
    {
        /// <summary>Coordinates; writable fields.</summary>
        public double X, Y, Z;

        /// <summary>Creates a vector from its coordinates.</summary>
        public V3d(double x, double y, double z)
        {
            // == uses double == and Equals uses double.Equals, so NaN coordinates are unequal
            // under == yet equal under Equals. Converting to V3f rounds to float, and magnitudes
            // beyond float range become infinity.
            X = x;
            Y = y;
            Z = z;
        }

        #region Constants

        /// <summary>(0, 0, 0).</summary>
        public static readonly V3d Zero = new V3d(0, 0, 0);

        /// <summary>(0, 0, 0), the same as <see cref="Zero"/>.</summary>
        public static readonly V3d OOO = Zero;

        /// <summary>(1, 1, 1).</summary>
        public static readonly V3d III = new V3d(1, 1, 1);

        /// <summary>(1, 0, 0).</summary>
        public static readonly V3d XAxis = new V3d(1, 0, 0);

        /// <summary>(0, 1, 0).</summary>
        public static readonly V3d YAxis = new V3d(0, 1, 0);

        /// <summary>(0, 0, 1).</summary>
        public static readonly V3d ZAxis = new V3d(0, 0, 1);

        #endregion

        #region Properties, methods

        /// <summary>Euclidean length.</summary>
        public double Length { get { return System.Math.Sqrt(X * X + Y * Y + Z * Z); } }

        /// <summary>A copy of unit length.</summary>
        public V3d Normalized { get { return this * (1.0 / Length); } }

        /// <summary>(X, Y, 0).</summary>
        public V3d XYO { get { return new V3d(X, Y, 0); } }

        /// <summary>Scales this vector in place to unit length.</summary>
        public void Normalize()
        {
            // Replaces this with its unit copy, and a zero vector becomes NaN in every coordinate.
            // Called on a copy, such as a property result or a readonly field, it changes only the
            // copy.
            this = Normalized;
        }

        /// <summary>Dot product.</summary>
        public double Dot(V3d b) { return X * b.X + Y * b.Y + Z * b.Z; }

        /// <summary>Right-handed cross product this × b.</summary>
        public V3d Cross(V3d b) { return Cross(this, b); }

        /// <summary>Right-handed cross product a × b (XAxis × YAxis = ZAxis).</summary>
        public static V3d Cross(V3d a, V3d b)
        {
            // Order matters: Cross(b, a) = -Cross(a, b), and parallel vectors give (nearly) zero.
            return new V3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        #endregion

        #region Operators

        /// <summary>Negation.</summary>
        public static V3d operator -(V3d a) { return new V3d(-a.X, -a.Y, -a.Z); }

        /// <summary>Sum.</summary>
        public static V3d operator +(V3d a, V3d b) { return new V3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }

        /// <summary>Difference.</summary>
        public static V3d operator -(V3d a, V3d b) { return new V3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }

        /// <summary>Component-wise product.</summary>
        public static V3d operator *(V3d a, V3d b) { return new V3d(a.X * b.X, a.Y * b.Y, a.Z * b.Z); }

        /// <summary>Scaling.</summary>
        public static V3d operator *(V3d a, double s) { return new V3d(a.X * s, a.Y * s, a.Z * s); }

        /// <summary>Scaling.</summary>
        public static V3d operator *(double s, V3d a) { return a * s; }

        /// <summary>Component-wise equality.</summary>
        public static bool operator ==(V3d a, V3d b) { return a.X == b.X && a.Y == b.Y && a.Z == b.Z; }

        /// <summary>Component-wise inequality.</summary>
        public static bool operator !=(V3d a, V3d b) { return !(a == b); }

        /// <summary>Converts to floats.</summary>
        public static explicit operator V3f(V3d v) { return new V3f((float)v.X, (float)v.Y, (float)v.Z); }

        #endregion

        #region Equality, text

        /// <summary>Value equality.</summary>
        public bool Equals(V3d o) { return X.Equals(o.X) && Y.Equals(o.Y) && Z.Equals(o.Z); }

        /// <summary>Value equality.</summary>
        public override bool Equals(object obj) { return obj is V3d && Equals((V3d)obj); }

        /// <summary>Hash of the coordinates.</summary>
        public override int GetHashCode() { return (X.GetHashCode() * 31 + Y.GetHashCode()) * 31 + Z.GetHashCode(); }

        /// <summary>"[x, y, z]", read back by <see cref="Parse"/>.</summary>
        public override string ToString() { return Fun.Format(X, Y, Z); }

        /// <summary>Reads the text of <see cref="ToString"/>.</summary>
        public static V3d Parse(string s)
        {
            // Three numbers are expected, X, Y and Z, as ToString writes them.
            var v = Fun.ParseList(s, null, 3);
            return new V3d(v[0], v[1], v[2]);
        }

        #endregion
    }
}
