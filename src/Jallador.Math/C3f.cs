using System;

namespace Jallador.Math
{
    /// <summary>
    /// An RGB colour of floats in [0, 1].
    /// </summary>
    public struct C3f
    {
        /// <summary>Channels.</summary>
        public float R, G, B;

        /// <summary>Reads "[r, g, b]" (brackets optional) with the given number format.</summary>
        public static C3f Parse(string s, IFormatProvider provider)
        {
            var v = Fun.ParseList(s, provider, 3);
            return new C3f { R = (float)v[0], G = (float)v[1], B = (float)v[2] };
        }
    }
}
