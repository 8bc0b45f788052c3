using System;
using System.Drawing;

namespace Jallador.Math
{
    /// <summary>
    /// An RGBA colour of floats in [0, 1].
    /// </summary>
    public struct C4f : IEquatable<C4f>
    {
        /// <summary>Channels.</summary>
        public float R, G, B, A;

        /// <summary>Creates a colour from its channels.</summary>
        public C4f(float r, float g, float b, float a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        /// <summary>Converts a System.Drawing colour.</summary>
        public C4f(Color c)
            : this(c.R / 255f, c.G / 255f, c.B / 255f, c.A / 255f)
        { }

        /// <summary>Opaque white.</summary>
        public static readonly C4f White = new C4f(1, 1, 1, 1);

        /// <summary>Opaque dark gray (20 % white).</summary>
        public static readonly C4f Gray20 = new C4f(0.2f, 0.2f, 0.2f, 1);

        /// <summary>Converts to a System.Drawing colour (channels clamped to [0, 1]).</summary>
        public Color ToColor()
        {
            Func<float, int> b = x => (int)System.Math.Round(Fun.Clamp(x, 0.0, 1.0) * 255);
            return Color.FromArgb(b(A), b(R), b(G), b(B));
        }

        /// <summary>Reads "[r, g, b, a]" (brackets optional) with the given number format.</summary>
        public static C4f Parse(string s, IFormatProvider provider)
        {
            var v = Fun.ParseList(s, provider, 4);
            return new C4f((float)v[0], (float)v[1], (float)v[2], (float)v[3]);
        }

        #region Equality

        /// <summary>Channel-wise equality.</summary>
        public static bool operator ==(C4f a, C4f b) { return a.R == b.R && a.G == b.G && a.B == b.B && a.A == b.A; }

        /// <summary>Channel-wise inequality.</summary>
        public static bool operator !=(C4f a, C4f b) { return !(a == b); }

        /// <summary>Value equality.</summary>
        public bool Equals(C4f o) { return R.Equals(o.R) && G.Equals(o.G) && B.Equals(o.B) && A.Equals(o.A); }

        /// <summary>Value equality.</summary>
        public override bool Equals(object obj) { return obj is C4f && Equals((C4f)obj); }

        /// <summary>Hash of the channels.</summary>
        public override int GetHashCode() { return ((R.GetHashCode() * 31 + G.GetHashCode()) * 31 + B.GetHashCode()) * 31 + A.GetHashCode(); }

        #endregion
    }
}
