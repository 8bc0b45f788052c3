namespace Jallador.Math
{
    /// <summary>
    /// A value that can be read and written.
    /// </summary>
    public interface IValue<T> : IGettableValue<T>
    {
    }
}
