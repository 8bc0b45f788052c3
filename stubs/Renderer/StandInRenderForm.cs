// Stand-in for the Direct3D render window: a WinForms Form that shows the render target
// by painting its clear colour (no geometry).
using System;
using System.Windows.Forms;
using Jallador.Math;
using Jallador.Sdk;

namespace Jallador.Rendering.StandIn
{
    public class StandInRenderForm : Form, IRenderView, IRenderTarget, IRenderForm
    {
        public StandInRenderForm(int width, int height, string title)
        {
            ClientSize = new System.Drawing.Size(width, height);
            Text = title;
            BackColor = System.Drawing.Color.Black;
        }

        #region IRenderView

        public void Begin() { }

        public void End() { }

        public object RenderControl { get { return this; } }

        /// <summary>
        /// Shows the frame: repaints the window in its clear colour.
        /// </summary>
        public void Flush()
        {
            Invalidate();
        }

        public void SetFullscreen(bool fullscreen, V2i resolution) { throw new NotSupportedException(); }

        public IRenderTarget RenderTarget { get { return this; } }

        public event EventHandler OnChangedSize;

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (OnChangedSize != null) OnChangedSize(this, e);
            if (RenderingRequired != null) RenderingRequired(this, e);
        }

        #endregion

        #region IRenderTarget

        int IRenderTarget.Width { get { return ClientSize.Width; } }

        int IRenderTarget.Height { get { return ClientSize.Height; } }

        public bool IsActive { get { return Visible && WindowState != FormWindowState.Minimized; } }

        private Viewport m_viewport = new Viewport();

        Viewport IRenderTarget.Viewport { get { return m_viewport; } }

        #endregion

        #region IRenderForm

        public event EventHandler RenderingRequired;

        public void PreRender() { }

        public void PostRender()
        {
            Flush();
        }

        #endregion
    }
}
