namespace Jallador.Math
{
    /// <summary>
    /// A 2D vector of doubles.
    /// </summary>
    public struct V2d
    {
        public double X;
        public double Y;

        public V2d(double x, double y)
        {
            X = x;
            Y = y;
        }
    }
}
