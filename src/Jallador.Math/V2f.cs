namespace Jallador.Math
{
    /// <summary>
    /// Only named (004 BufferInfo lists it as a vertex type); no member is used.
    /// </summary>
    public struct V2f
    {
    }
}
