namespace Jallador.Rendering
{
    /// <summary>
    /// Compare function of depth, stencil and alpha tests.
    /// </summary>
    public enum Compare
    {
        Never,
        Less,
        Equal,
        LessEqual,
        Greater,
        NotEqual,
        GreaterEqual,
        Always
    }

    public enum BlendOption
    {
        Zero,
        One,
        SourceAlpha,
        InvSourceAlpha
    }

    public enum BlendOperation
    {
        Add,
        Subtract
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
