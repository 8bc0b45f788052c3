namespace Jallador.Math
{
    /// <summary>
    /// A closed interval of ints [Min, Max].
    /// </summary>
    public struct Range1i
    {
        /// <summary>Bounds.</summary>
        public int Min, Max;

        /// <summary>Creates [min, max].</summary>
        public Range1i(int min, int max)
        {
            Min = min;
            // Size counts steps: [2, 5] has Size 3 yet holds four ints. No order is enforced.
            Max = max;
        }

        /// <summary>Max - Min.</summary>
        public int Size { get { return Max - Min; } }
    }
}
