// Stand-in for the Direct3D render-to-texture target: its image is a bitmap of the clear colour.
using System;
using System.Drawing;
using Jallador.Math;

namespace Jallador.Rendering.StandIn
{
    public class StandInRenderToTextureTarget : IRenderToTextureTarget
    {
        private int m_width;
        private int m_height;

        public StandInRenderToTextureTarget(int width, int height)
        {
            m_width = width;
            m_height = height;
            m_viewport.BatchUpdate(0, 0, width, height);
        }

        public int Width { get { return m_width; } }

        public int Height { get { return m_height; } }

        public bool IsActive { get { return true; } }

        private Viewport m_viewport = new Viewport();

        public Viewport Viewport { get { return m_viewport; } }

        public C4f BackgroundColor { get; set; }

        /// <summary>
        /// Nothing to copy: <see cref="Image"/> is made when asked for.
        /// </summary>
        public bool CopyToImage { set { } }

        /// <summary>
        /// The rendered frame: the clear colour.
        /// </summary>
        public Image Image
        {
            get
            {
                var bitmap = new Bitmap(m_width, m_height);
                using (var g = Graphics.FromImage(bitmap)) g.Clear(BackgroundColor.ToColor());
                return bitmap;
            }
        }

        public Image DepthImage { get { throw new NotSupportedException(); } }
    }
}
