namespace Jallador.Rendering
{
    /// <summary>
    /// Something the renderer renders into: a window or a texture.
    /// </summary>
    public interface IRenderTarget
    {
        int Width { get; }
        int Height { get; }

        /// <summary>
        /// False while the target can not be rendered to (for example a hidden window).
        /// </summary>
        bool IsActive { get; }

        /// <summary>
        /// The rectangle rendered to.
        /// </summary>
        Viewport Viewport { get; }

        /// <summary>
        /// The colour the target is cleared to before a frame.
        /// </summary>
        Jallador.Math.C4f BackgroundColor { set; }
    }

    /// <summary>
    /// A render target whose result is read back as an image.
    /// </summary>
    public interface IRenderToTextureTarget : IRenderTarget
    {
        /// <summary>
        /// Whether each frame is copied into <see cref="Image"/>.
        /// </summary>
        bool CopyToImage { set; }
        System.Drawing.Image Image { get; }
        System.Drawing.Image DepthImage { get; }
    }
}
