namespace Jallador.Math
{
    /// <summary>
    /// A ray: Origin + t * Direction.
    /// </summary>
    public struct Ray3d
    {
        /// <summary>Start point and direction.</summary>
        public V3d Origin, Direction;

        /// <summary>Creates a ray.</summary>
        public Ray3d(V3d origin, V3d direction)
        {
            Origin = origin;
            // Direction is kept as given, so t is measured in units of its length.
            Direction = direction;
        }
    }
}
