/*
 * Wraps an action as an IDisposable whose first Dispose call runs it.
 */
using System;

namespace Jallador.Runtime
{
    /// <summary>
    /// Runs an action when disposed (once).
    /// </summary>
    public class Disposable : IDisposable
    {
        private Action m_onDispose;

        public Disposable(Action onDispose)
        {
            m_onDispose = onDispose;
        }

        public void Dispose()
        {
            var onDispose = m_onDispose;
            // Clearing the field before the call makes later Dispose calls do nothing.
            m_onDispose = null;
            if (onDispose != null) onDispose();
        }
    }
}
