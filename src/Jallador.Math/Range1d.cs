namespace Jallador.Math
{
    /// <summary>
    /// A closed interval of doubles [Min, Max].
    /// </summary>
    public struct Range1d
    {
        /// <summary>Bounds.</summary>
        public double Min, Max;

        /// <summary>Creates [min, max].</summary>
        public Range1d(double min, double max)
        {
            Min = min;
            // No order is enforced; with Min above Max, Size is negative.
            Max = max;
        }

        /// <summary>Max - Min.</summary>
        public double Size { get { return Max - Min; } }
    }
}
