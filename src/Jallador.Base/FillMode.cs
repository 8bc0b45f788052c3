namespace Jallador.Base
{
    /// <summary>
    /// How polygons are filled.
    /// </summary>
    public enum FillMode
    {
        Fill,
        Line,
        Point,
        Solid = Fill,
        Wireframe = Line
    }

    /// <summary>
    /// Which side of polygons is culled.
    /// </summary>
    public enum CullMode
    {
        None,
        Clockwise,
        CounterClockwise
    }
}
