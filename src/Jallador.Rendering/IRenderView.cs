namespace Jallador.Rendering
{
    /// <summary>
    /// A view that shows a render target: a window, a control, or a stream of frames.
    /// </summary>
    public interface IRenderView
    {
        /// <summary>
        /// The WinForms control that shows the view, or null (console mode).
        /// </summary>
        object RenderControl { get; }

        /// <summary>
        /// Presents the rendered frame.
        /// </summary>
        void Flush();
        IRenderTarget RenderTarget { get; }
    }

    /// <summary>
    /// A render view that can be docked into another window.
    /// </summary>
    public interface IDockableRenderView : IRenderView
    {
    }
}
