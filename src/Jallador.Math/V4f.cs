namespace Jallador.Math
{
    /// <summary>
    /// A 4D vector of floats (vertex data).
    /// </summary>
    public struct V4f
    {
        /// <summary>Coordinates.</summary>
        public float X, Y, Z, W;
    }
}
