namespace Jallador.Rendering
{
    /// <summary>
    /// Compare function of depth, stencil and alpha tests.
    /// </summary>
    public enum Compare
    {
        LessEqual,
        Always
    }

    public enum BlendOption
    {
        SourceAlpha,
        InvSourceAlpha
    }

    public enum BlendOperation
    {
        Add
    }

    public enum AntiAliasingMode
    {
        None,
        Off = None
    }

    /// <summary>
    /// Primitive topology of a draw call.
    /// </summary>
    public enum GeometryMode
    {
        PointList,
        LineList,
        LineStrip,
        TriangleList,
        TriangleStrip
    }
}
