using System;
using Jallador.Math;

namespace Jallador.Rendering
{
    /// <summary>
    /// A view that shows a render target: a window, a control, or a stream of frames.
    /// </summary>
    public interface IRenderView
    {
        void Begin();
        void End();

        /// <summary>
        /// The WinForms control that shows the view, or null (console mode).
        /// </summary>
        object RenderControl { get; }

        /// <summary>
        /// Presents the rendered frame.
        /// </summary>
        void Flush();
        void SetFullscreen(bool fullscreen, V2i resolution);
        IRenderTarget RenderTarget { get; }
        event EventHandler OnChangedSize;
    }

    /// <summary>
    /// A render view that can be docked into another window.
    /// </summary>
    public interface IDockableRenderView : IRenderView
    {
    }
}
