/*
 * Holds a numerator and denominator exactly as given, without reducing or checking them, and
 * converts to and from the text "n/d" in the invariant culture.
 */
using System;
using System.Globalization;

namespace Jallador.Math
{
    /// <summary>
    /// A rational number, numerator / denominator.
    /// </summary>
    public struct Fraction
    {
        public long Numerator;
        public long Denominator;

        public Fraction(long numerator, long denominator)
        {
            Numerator = numerator;
            Denominator = denominator;
        }

        /// <summary>"numerator/denominator", read back by <see cref="Parse"/>.</summary>
        public override string ToString()
        {
            return Numerator.ToString(CultureInfo.InvariantCulture) + "/" + Denominator.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>Reads "n/d"; a plain "n" means n/1.</summary>
        public static Fraction Parse(string s)
        {
            var parts = s.Split('/');
            // "3/4" splits into two parts, while "7" gives one part and reads as 7/1; more than
            // one slash is rejected. Parts are trimmed, so " 3 / 4 " reads as 3/4.
            if (parts.Length > 2) throw new FormatException("Not a fraction: " + s);
            return new Fraction(long.Parse(parts[0].Trim(), CultureInfo.InvariantCulture),
                                parts.Length == 2 ? long.Parse(parts[1].Trim(), CultureInfo.InvariantCulture) : 1);
        }
    }
}
