/*
 * Requests processing and re-enqueues itself on each run, so the queue keeps running it.
 */
using Jallador.Runtime;

namespace Jallador.Commands
{
    public class ForceMaxFramerate : ICommand
    {
        #region ICommand Members

        public void Do(CommandQueue sender)
        {
            Kernel.NeedProcessing = true;
            sender.Enqueue(this);
        }

        #endregion
    }
}
