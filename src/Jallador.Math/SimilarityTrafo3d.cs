namespace Jallador.Math
{
    /// <summary>
    /// Only named (007 DefaultStates lists it as a state value type); no member is used.
    /// </summary>
    public struct SimilarityTrafo3d
    {
    }
}
