namespace Jallador.Control
{
    /// <summary>
    /// A state holding a bool.
    /// </summary>
    public class BoolState : SingleValueState<bool>
    {
    }
}
