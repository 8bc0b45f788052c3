using System;

namespace Jallador.Math
{
    /// <summary>
    /// A 2D vector of doubles.
    /// </summary>
    public struct V2d : IEquatable<V2d>
    {
        /// <summary>Coordinates; writable fields.</summary>
        public double X, Y;

        /// <summary>Creates a vector from its coordinates.</summary>
        public V2d(double x, double y)
        {
            // == and Equals differ on NaN: == treats NaN as unequal to itself and Equals as equal,
            // so a NaN key still works in a dictionary.
            X = x;
            // Dividing by a vector with a zero coordinate gives infinity or NaN there, not an
            // exception.
            Y = y;
        }

        /// <summary>Converts an int vector.</summary>
        public V2d(V2i v)
        {
            // Every int converts to double exactly, so no rounding happens here.
            X = v.X;
            Y = v.Y;
        }

        /// <summary>(0, 0).</summary>
        public static readonly V2d Zero = new V2d(0, 0);

        /// <summary>(0, 0), the same as <see cref="Zero"/>.</summary>
        public static readonly V2d OO = Zero;

        /// <summary>Euclidean length.</summary>
        public double Length { get { return System.Math.Sqrt(X * X + Y * Y); } }

        #region Operators

        /// <summary>Explicit only: an implicit conversion would make ICamera.CalculatePickRay(V2i, V2i) bind to the (V2d, V2i) overload.</summary>
        public static explicit operator V2d(V2i v) { return new V2d(v); }

        /// <summary>Adds s to both coordinates.</summary>
        public static V2d operator +(V2d a, double s) { return new V2d(a.X + s, a.Y + s); }

        /// <summary>Component-wise product.</summary>
        public static V2d operator *(V2d a, V2d b) { return new V2d(a.X * b.X, a.Y * b.Y); }

        /// <summary>Scales both coordinates.</summary>
        public static V2d operator *(V2d a, double s) { return new V2d(a.X * s, a.Y * s); }

        /// <summary>Component-wise quotient.</summary>
        public static V2d operator /(V2d a, V2d b) { return new V2d(a.X / b.X, a.Y / b.Y); }

        /// <summary>(s / X, s / Y).</summary>
        public static V2d operator /(double s, V2d a) { return new V2d(s / a.X, s / a.Y); }

        /// <summary>Component-wise equality.</summary>
        public static bool operator ==(V2d a, V2d b) { return a.X == b.X && a.Y == b.Y; }

        /// <summary>Component-wise inequality.</summary>
        public static bool operator !=(V2d a, V2d b) { return !(a == b); }

        #endregion

        #region Equality, text

        /// <summary>Value equality.</summary>
        public bool Equals(V2d other) { return X.Equals(other.X) && Y.Equals(other.Y); }

        /// <summary>Value equality.</summary>
        public override bool Equals(object obj) { return obj is V2d && Equals((V2d)obj); }

        /// <summary>Hash of the coordinates.</summary>
        public override int GetHashCode() { return X.GetHashCode() * 31 + Y.GetHashCode(); }

        /// <summary>"[x, y]", read back by <see cref="Parse"/>.</summary>
        public override string ToString() { return Fun.Format(X, Y); }

        /// <summary>Reads the text of <see cref="ToString"/>.</summary>
        public static V2d Parse(string s)
        {
            // ToString writes X then Y, and Parse reads them back in that order.
            var v = Fun.ParseList(s, null, 2);
            return new V2d(v[0], v[1]);
        }

        #endregion
    }
}
