namespace Jallador.Math
{
    /// <summary>
    /// A value that can be read.
    /// </summary>
    public interface IGettableValue<T>
    {
        /// <summary>The current value.</summary>
        T Val { get; }
    }
}
