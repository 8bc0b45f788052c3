namespace Jallador.Math
{
    /// <summary>
    /// An axis-aligned 3D box of doubles.
    /// </summary>
    public struct Box3d
    {
        /// <summary>Corners.</summary>
        public V3d Min, Max;

        /// <summary>The empty box (Min = +inf, Max = -inf), to be grown by <see cref="ExtendBy"/>.</summary>
        public static readonly Box3d Invalid = new Box3d
        {
            Min = new V3d(double.PositiveInfinity, double.PositiveInfinity, double.PositiveInfinity),
            Max = new V3d(double.NegativeInfinity, double.NegativeInfinity, double.NegativeInfinity)
        };

        /// <summary>(Min + Max) / 2.</summary>
        public V3d Center { get { return (Min + Max) * 0.5; } }

        /// <summary>Grows this box in place to contain p.</summary>
        public void ExtendBy(V3d p)
        {
            Min = new V3d(System.Math.Min(Min.X, p.X), System.Math.Min(Min.Y, p.Y), System.Math.Min(Min.Z, p.Z));
            Max = new V3d(System.Math.Max(Max.X, p.X), System.Math.Max(Max.Y, p.Y), System.Math.Max(Max.Z, p.Z));
        }
    }
}
