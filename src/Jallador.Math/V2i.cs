using System;

namespace Jallador.Math
{
    /// <summary>
    /// A 2D vector of ints (pixel positions and sizes).
    /// </summary>
    public struct V2i : IEquatable<V2i>
    {
        /// <summary>Coordinates; writable fields.</summary>
        public int X, Y;

        /// <summary>Creates a vector from its coordinates.</summary>
        public V2i(int x, int y)
        {
            // Hash collisions are easy: (1, 0) and (0, 31) both hash to 31.
            X = x;
            // Equals and == both compare coordinates with int ==, so they always agree.
            Y = y;
        }

        /// <summary>(0, 0).</summary>
        public static readonly V2i Zero = new V2i(0, 0);

        #region Operators

        /// <summary>Component-wise sum.</summary>
        public static V2i operator +(V2i a, V2i b) { return new V2i(a.X + b.X, a.Y + b.Y); }

        /// <summary>Component-wise difference.</summary>
        public static V2i operator -(V2i a, V2i b) { return new V2i(a.X - b.X, a.Y - b.Y); }

        /// <summary>Component-wise equality.</summary>
        public static bool operator ==(V2i a, V2i b) { return a.X == b.X && a.Y == b.Y; }

        /// <summary>Component-wise inequality.</summary>
        public static bool operator !=(V2i a, V2i b) { return !(a == b); }

        #endregion

        #region Equality, text

        /// <summary>Value equality.</summary>
        public bool Equals(V2i other) { return this == other; }

        /// <summary>Value equality.</summary>
        public override bool Equals(object obj) { return obj is V2i && this == (V2i)obj; }

        /// <summary>Hash of the coordinates.</summary>
        public override int GetHashCode() { return X * 31 + Y; }

        /// <summary>"[x, y]", read back by <see cref="Parse"/>.</summary>
        public override string ToString() { return Fun.Format(X, Y); }

        /// <summary>Reads the text of <see cref="ToString"/>.</summary>
        public static V2i Parse(string s)
        {
            // Two numbers are expected, X first, as ToString writes them.
            var v = Fun.ParseList(s, null, 2);
            return new V2i((int)v[0], (int)v[1]);
        }

        #endregion
    }
}
