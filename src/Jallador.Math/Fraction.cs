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
    }
}
