namespace Jallador.Math
{
    /// <summary>
    /// An RGBA colour of bytes.
    /// </summary>
    public struct C4b
    {
        /// <summary>Channels.</summary>
        public byte R, G, B, A;

        /// <summary>Creates a colour from its channels.</summary>
        public C4b(byte r, byte g, byte b, byte a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        /// <summary>Opaque white.</summary>
        public static readonly C4b White = new C4b(255, 255, 255, 255);

        /// <summary>Opaque black.</summary>
        public static readonly C4b Black = new C4b(0, 0, 0, 255);

        #region Text

        /// <summary>"[r, g, b, a]", read back by <see cref="Parse"/>.</summary>
        public override string ToString() { return Fun.Format(R, G, B, A); }

        /// <summary>Reads the text of <see cref="ToString"/>.</summary>
        public static C4b Parse(string s)
        {
            var v = Fun.ParseList(s, null, 4);
            return new C4b((byte)v[0], (byte)v[1], (byte)v[2], (byte)v[3]);
        }

        #endregion
    }
}
