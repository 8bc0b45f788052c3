namespace Jallador.Math
{
    /// <summary>
    /// Mappings of [0, 1] onto [0, 1] for animations, usable as Func&lt;double, double&gt;.
    /// </summary>
    public static class Mapping
    {
        /// <summary>The identity.</summary>
        public static double Linear(double t) { return t; }

        /// <summary>Slow at both ends: 3t² - 2t³.</summary>
        public static double EaseInEaseOut(double t) { return t * t * (3 - 2 * t); }
    }
}
