namespace Jallador.Math
{
    /// <summary>
    /// A 2D vector of floats (vertex data).
    /// </summary>
    public struct V2f
    {
        /// <summary>Coordinates.</summary>
        public float X, Y;
    }
}
