using System;
using System.Threading;

namespace Jallador.Runtime
{
    /// <summary>
    /// A command that runs an action. <see cref="Finished"/> is raised by whoever knows that the
    /// command's work is done (an animation ends cycles later), not by <see cref="Do"/>.
    /// </summary>
    public class Cmd : ICommand
    {
        private Action<CommandQueue> m_command;
        private CancellationToken m_cancel;

        /// <summary>
        /// Raised when the work of the command is done. A public field: the code that knows
        /// (for example an animation's end) tests and invokes it.
        /// </summary>
        public EventHandler Finished;

        /// <summary>A command whose action is set later through <see cref="Command"/>.</summary>
        public Cmd()
        {
        }

        /// <summary>A command that runs command unless cancel was cancelled.</summary>
        public Cmd(Action<CommandQueue> command, CancellationToken cancel)
        {
            m_command = command;
            m_cancel = cancel;
        }

        /// <summary>The action run by <see cref="Do"/>.</summary>
        public Action<CommandQueue> Command
        {
            get { return m_command; }
            set { m_command = value; }
        }

        public void Do(CommandQueue sender)
        {
            if (m_command != null && !m_cancel.IsCancellationRequested) m_command(sender);
        }
    }
}
