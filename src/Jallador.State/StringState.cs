namespace Jallador.State
{
    /// <summary>
    /// A state holding a string.
    /// </summary>
    public class StringState : ValueState<string>
    {
    }
}
