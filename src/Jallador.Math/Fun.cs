using System;
using System.Globalization;
using System.Linq;

namespace Jallador.Math
{
    /// <summary>
    /// Math functions, most also as extension methods on double.
    /// </summary>
    public static class Fun
    {
        #region Plain functions

        /// <summary>Angle of (x, y) in radians.</summary>
        public static double Atan2(double y, double x) { return System.Math.Atan2(y, x); }

        /// <summary>Arc tangent.</summary>
        public static double Atan(double x) { return System.Math.Atan(x); }

        /// <summary>Tangent.</summary>
        public static double Tan(double x) { return System.Math.Tan(x); }

        /// <summary>Cosine.</summary>
        public static double Cos(double x) { return System.Math.Cos(x); }

        /// <summary>x to the power y.</summary>
        public static double Pow(double x, double y) { return System.Math.Pow(x, y); }

        /// <summary>The smallest integer not below x.</summary>
        public static double Ceiling(double x) { return System.Math.Ceiling(x); }

        /// <summary>The smaller value.</summary>
        public static double Min(double a, double b) { return System.Math.Min(a, b); }

        /// <summary>The larger value.</summary>
        public static double Max(double a, double b) { return System.Math.Max(a, b); }

        /// <summary>-1, 0 or 1.</summary>
        public static int Sign(double x) { return System.Math.Sign(x); }

        /// <summary>a + (b - a) * t: a at t = 0, b at t = 1.</summary>
        public static double Lerp(double t, double a, double b) { return a + (b - a) * t; }

        /// <summary>a + (b - a) * t: a at t = 0, b at t = 1.</summary>
        public static V3d Lerp(double t, V3d a, V3d b) { return a + (b - a) * t; }

        /// <summary>Number of decimal digits after the point of x as written in full (1.25: 2, 1e-5: 5); 0 for NaN and infinities.</summary>
        public static int DigitCountOfFractionalPart(double x)
        {
            if (double.IsNaN(x) || double.IsInfinity(x)) return 0;
            var s = x.ToString("R", CultureInfo.InvariantCulture).Split('E');
            int point = s[0].IndexOf('.');
            int digits = point < 0 ? 0 : s[0].Length - point - 1;
            return System.Math.Max(0, digits - (s.Length > 1 ? int.Parse(s[1], CultureInfo.InvariantCulture) : 0));
        }

        #endregion

        #region Extensions

        /// <summary>Absolute value.</summary>
        public static double Abs(this double x) { return System.Math.Abs(x); }

        /// <summary>Square root.</summary>
        public static double Sqrt(this double x) { return System.Math.Sqrt(x); }

        /// <summary>Logarithm to base 2.</summary>
        public static double Log2(this double x) { return System.Math.Log(x) / System.Math.Log(2.0); }

        /// <summary>2 to the power x.</summary>
        public static double PowerOfTwo(this double x) { return System.Math.Pow(2.0, x); }

        /// <summary>True for NaN.</summary>
        public static bool IsNaN(this double x) { return double.IsNaN(x); }

        /// <summary>True if |x| is below 1e-16.</summary>
        public static bool IsTiny(this double x) { return System.Math.Abs(x) < 1e-16; }

        /// <summary>x limited to [min, max].</summary>
        public static double Clamp(this double x, double min, double max) { return x < min ? min : x > max ? max : x; }

        /// <summary>x truncated to an int.</summary>
        public static int ToInt(this double x) { return (int)x; }

        /// <summary>The word in the plural (an appended "s") unless count is 1.</summary>
        public static string Plural(this string word, int count) { return count == 1 ? word : word + "s"; }

        #endregion

        #region Text of vectors and matrices

        /// <summary>"[a, b, ...]", numbers in the invariant culture, doubles round-trip exact.</summary>
        internal static string Format(params object[] items)
        {
            return "[" + string.Join(", ", items.Select(o =>
                o is double ? ((double)o).ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(o, CultureInfo.InvariantCulture))) + "]";
        }

        /// <summary>The count numbers of a text like "[a, b, ...]" (brackets and nesting ignored); the invariant culture if provider is null.</summary>
        internal static double[] ParseList(string s, IFormatProvider provider, int count)
        {
            provider = provider ?? CultureInfo.InvariantCulture;
            var sep = NumberFormatInfo.GetInstance(provider).NumberDecimalSeparator == "," ? new[] { '[', ']', ';', ' ' } : new[] { '[', ']', ',', ';', ' ' };
            var parts = s.Split(sep, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != count) throw new FormatException("Expected " + count + " numbers: " + s);
            return parts.Select(p => double.Parse(p, NumberStyles.Float, provider)).ToArray();
        }

        #endregion
    }
}
