using System;
using System.Diagnostics;

namespace Jallador.Runtime
{
    /// <summary>
    /// A command that runs its action in every cycle of its queue, or at most every delay
    /// seconds (the first time at once), until disposed.
    /// </summary>
    public class PeriodicCmd : ICommand, IDisposable
    {
        private Action<CommandQueue> m_action;
        private double m_delay;
        private Stopwatch m_clock = Stopwatch.StartNew();
        private double m_next;
        private bool m_disposed;

        /// <summary>Runs action in every cycle.</summary>
        public PeriodicCmd(Action<CommandQueue> action)
            : this(action, 0.0)
        {
        }

        /// <summary>Runs action every delay seconds.</summary>
        public PeriodicCmd(Action<CommandQueue> action, double delay)
        {
            m_action = action;
            m_delay = delay;
        }

        public void Do(CommandQueue sender)
        {
            if (m_disposed) return;
            double now = m_clock.Elapsed.TotalSeconds;
            if (now >= m_next)
            {
                m_next = now + m_delay;
                m_action(sender);
            }
            if (!m_disposed) sender.Enqueue(this);
        }

        /// <summary>Stops the command: it neither runs nor re-queues itself again.</summary>
        public void Dispose()
        {
            m_disposed = true;
        }
    }
}
