namespace Jallador.Math
{
    /// <summary>
    /// Mathematical constants.
    /// </summary>
    public static class Constant
    {
        /// <summary>π / 2.</summary>
        public const double PiHalf = System.Math.PI / 2;

        /// <summary>2π.</summary>
        public const double PiTimesTwo = System.Math.PI * 2;
    }
}
