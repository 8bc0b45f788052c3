namespace Jallador.Math
{
    /// <summary>
    /// Only named (BufferInfo lists it as a vertex type); no member is used.
    /// </summary>
    public struct V2f
    {
    }
}
