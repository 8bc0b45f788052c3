namespace Jallador.Runtime
{
    /// <summary>
    /// An object that completes itself after it has been read by a coder
    /// (for example, rebuilds what it does not code).
    /// </summary>
    public interface IAwakeable
    {
        /// <summary>
        /// Called by the reading coder once all fields of the object are read.
        /// </summary>
        void Awake();
    }
}
