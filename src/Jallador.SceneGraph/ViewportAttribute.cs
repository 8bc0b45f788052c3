/*
 * An attribute node that sets the render target's viewport to the full target, its left or right
 * half, or a custom box while its child renders, and then restores the previous viewport. The
 * custom box is kept as min and size, and setting X or Y moves it without resizing it.
 */
namespace Jallador.SceneGraph
{
    using Jallador.Algodat;
    using Jallador.Math;
    using Jallador.Rendering;

    public class ViewportAttribute : AbstractAttribute, IRenderable
    {
        public ViewportAttribute()
            : this(Mode.Full, null)
        {
        }
        public ViewportAttribute(INode child)
            : this(Mode.Full, child)
        {
        }
        public ViewportAttribute(Mode mode)
            : this(mode, null)
        {
        }

        /// <summary>
        /// Default box at the origin, 1 by 1; read only in Custom mode.
        /// </summary>
        private Box2i m_dims = Box2i.FromMinAndSize(0, 0, 1, 1);
        private Mode m_mode = Mode.Full;

        public ViewportAttribute(Mode mode, INode child)
            : base(child)
        {
            m_mode = mode;
        }

        public ViewportAttribute(int x, int y, int w, int h)
            : this(x, y, w, h, null)
        {
        }

        public ViewportAttribute(int x, int y, int w, int h, INode child)
        {
            m_dims = Box2i.FromMinAndSize(x, y, w, h);
            m_mode = Mode.Custom;
            SubNode = child;
        }

        public Box2i Dimensions
        {
            get
            {
                return m_dims;
            }
            set
            {
                m_dims = value;
            }
        }

        public int X
        {
            get
            {
                return m_dims.Min.X;
            }
            set
            {
                // Moves the box and keeps its width: with Min.X 10 and Max.X 50, setting 20 gives
                // Min.X 20 and Max.X 60.
                m_dims.Max.X += value - m_dims.Min.X;
                m_dims.Min.X = value;
            }
        }

        public int Y
        {
            get
            {
                return m_dims.Min.Y;
            }
            set
            {
                m_dims.Max.Y += value - m_dims.Min.Y;
                m_dims.Min.Y = value;
            }
        }

        public int Width
        {
            get
            {
                return m_dims.SizeX;
            }
            set
            {
                m_dims.SizeX = value;
            }
        }

        public int Height
        {
            get
            {
                return m_dims.SizeY;
            }
            set
            {
                m_dims.SizeY = value;
            }
        }

        public enum Mode
        {
            Custom,
            Full,
            LeftHalf,
            RightHalf
        }

        #region IRenderable Members

        public bool Render(RenderTraversal traversal)
        {
            var target = traversal.DefaultRenderTarget;

            var viewport = target.Viewport;
            // The current viewport is copied first so it can be restored after the child renders.
            var beforeDimensions = Box2i.FromMinAndSize(viewport.X, viewport.Y, viewport.Width, viewport.Height);

            switch (m_mode)
            {
                case Mode.Full:
                    viewport.BatchUpdate(0, 0, target.Width, target.Height);
                    break;
                case Mode.Custom:
                    viewport.BatchUpdate(X, Y, Width, Height);
                    break;
                case Mode.LeftHalf:
                    viewport.BatchUpdate(0, 0, target.Width / 2, target.Height);
                    break;
                case Mode.RightHalf:
                    // Integer halves: for a target width of 801, both halves are 400 wide and the
                    // right one starts at 400.
                    int w = target.Width / 2;
                    viewport.BatchUpdate(w, 0, w, target.Height);
                    break;
            }

            // The child renders with the changed viewport. Its result is ignored, and this node
            // always returns true.
            m_child.Render(traversal);

            viewport.BatchUpdate(beforeDimensions.Min.X, beforeDimensions.Min.Y, beforeDimensions.SizeX, beforeDimensions.SizeY);

            return true;
        }

        public bool PrepareRender(PrepareRenderTraversal traversal)
        {
            // Preparation leaves the viewport untouched and only forwards to the child.
            return m_child.PrepareRender(traversal);
        }
        #endregion
    }

}
