namespace Jallador.Math
{
    /// <summary>
    /// An axis-aligned 2D box of ints (viewports). Min and Max are fields, so Min.X can be written in place.
    /// </summary>
    public struct Box2i
    {
        /// <summary>Corners.</summary>
        public V2i Min, Max;

        /// <summary>The box from (x, y) with size (w, h).</summary>
        public static Box2i FromMinAndSize(int x, int y, int w, int h)
        {
            return new Box2i { Min = new V2i(x, y), Max = new V2i(x + w, y + h) };
        }

        /// <summary>Max.X - Min.X; setting it moves Max.X.</summary>
        public int SizeX
        {
            get { return Max.X - Min.X; }
            set { Max.X = Min.X + value; }
        }

        /// <summary>Max.Y - Min.Y; setting it moves Max.Y.</summary>
        public int SizeY
        {
            get { return Max.Y - Min.Y; }
            set { Max.Y = Min.Y + value; }
        }
    }
}
