namespace Jallador.Math
{
    /// <summary>
    /// An axis-aligned 2D box of doubles.
    /// </summary>
    public struct Box2d
    {
        /// <summary>Corners.</summary>
        public V2d Min, Max;

        /// <summary>Creates a box from its corners.</summary>
        public Box2d(V2d min, V2d max)
        {
            Min = min;
            Max = max;
        }

        /// <summary>[0, 1] x [0, 1].</summary>
        public static readonly Box2d Unit = new Box2d(new V2d(0, 0), new V2d(1, 1));

        /// <summary>True if Min exceeds Max in some coordinate.</summary>
        public bool IsInvalid { get { return Min.X > Max.X || Min.Y > Max.Y; } }

        /// <summary>Max - Min.</summary>
        public V2d Size { get { return new V2d(SizeX, SizeY); } }

        /// <summary>Max.X - Min.X.</summary>
        public double SizeX { get { return Max.X - Min.X; } }

        /// <summary>Max.Y - Min.Y.</summary>
        public double SizeY { get { return Max.Y - Min.Y; } }
    }
}
