namespace Jallador.Math
{
    /// <summary>
    /// Only named (DefaultStates lists it as a state value type); no member is used.
    /// </summary>
    public struct RigidTrafo3d
    {
    }
}
