using System;
using System.Collections.Generic;

namespace Jallador.Runtime
{
    /// <summary>
    /// Queue of commands, processed once a cycle by the kernel. Commands that are queued
    /// while the queue is processed (for example by a command re-queueing itself) run in
    /// the next call of <see cref="ProcessCommands"/>.
    /// </summary>
    public class CommandQueue
    {
        private List<Action<CommandQueue>> m_commands = new List<Action<CommandQueue>>();

        public void Enqueue(ICommand command)
        {
            Enqueue(command.Do);
        }

        public void Enqueue(Action<CommandQueue> command)
        {
            lock (m_commands) m_commands.Add(command);
        }

        /// <summary>
        /// Queues the action so that it runs in every cycle.
        /// </summary>
        public void EnqueuePeriodic(Action<CommandQueue> command)
        {
            Action<CommandQueue> periodic = null;
            periodic = queue => { command(queue); queue.Enqueue(periodic); };
            Enqueue(periodic);
        }

        /// <summary>
        /// Runs the commands that were queued before this call.
        /// </summary>
        public void ProcessCommands()
        {
            Action<CommandQueue>[] commands;
            lock (m_commands)
            {
                commands = m_commands.ToArray();
                m_commands.Clear();
            }
            foreach (var command in commands) command(this);
        }
    }
}
