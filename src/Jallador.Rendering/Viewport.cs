namespace Jallador.Rendering
{
    /// <summary>
    /// The rectangle of a render target that is rendered to.
    /// </summary>
    public class Viewport
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;

        /// <summary>
        /// Sets the whole rectangle at once.
        /// </summary>
        public void BatchUpdate(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }
    }
}
