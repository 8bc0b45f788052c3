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
        private IRenderTarget m_target;

        /// <summary>
        /// A window showing itself, or the given render target when there is one.
        /// </summary>
        public StandInRenderForm(int width, int height, string title, IRenderTarget target = null)
        {
            ClientSize = new System.Drawing.Size(width, height);
            Text = title;
            m_target = target;
            m_viewport.BatchUpdate(0, 0, width, height);
        }

        #region IRenderView

        public object RenderControl { get { return this; } }

        /// <summary>
        /// Shows the frame: repaints the window in its clear colour.
        /// </summary>
        public void Flush()
        {
            Invalidate();
        }

        public IRenderTarget RenderTarget { get { return m_target ?? this; } }

        #endregion

        private bool m_closing;

        /// <summary>
        /// Raises FormClosing once at a time: Mono's Application.Exit closes every form again, so a
        /// FormClosing handler that calls it (as SimpleRenderApplication's does) would recurse.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (m_closing) return;
            m_closing = true;
            try { base.OnFormClosing(e); }
            finally { m_closing = false; }
        }

        #region IRenderTarget

        int IRenderTarget.Width { get { return ClientSize.Width; } }

        int IRenderTarget.Height { get { return ClientSize.Height; } }

        public bool IsActive { get { return Visible && WindowState != FormWindowState.Minimized; } }

        private Viewport m_viewport = new Viewport();

        Viewport IRenderTarget.Viewport { get { return m_viewport; } }

        /// <summary>
        /// The clear colour, which the window is painted in (opaque).
        /// </summary>
        public C4f BackgroundColor
        {
            set { BackColor = System.Drawing.Color.FromArgb(255, value.ToColor()); }
        }

        #endregion

        #region IRenderForm

        public event EventHandler RenderingRequired;

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (RenderingRequired != null) RenderingRequired(this, e);
        }

        public void PreRender() { }

        public void PostRender()
        {
            Flush();
        }

        #endregion
    }
}
