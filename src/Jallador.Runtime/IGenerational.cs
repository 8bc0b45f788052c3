namespace Jallador.Runtime
{
    /// <summary>
    /// An object whose generation counts up with every change.
    /// </summary>
    public interface IGenerational
    {
        int Generation { get; }
    }
}
