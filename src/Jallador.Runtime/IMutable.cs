using System;

namespace Jallador.Runtime
{
    /// <summary>
    /// An object that tells when it has changed.
    /// </summary>
    public interface IMutable
    {
        /// <summary>
        /// Raised after each change.
        /// </summary>
        event EventHandler Changed;
    }
}
