using System;

namespace Jallador.Runtime
{
    /// <summary>
    /// The kernel's event queue (<see cref="Kernel.EQ"/>): observes the event sources (for example
    /// WinForms controls attached with AttachToKernelEQ), records begins and ends in the
    /// <see cref="EventTable"/> and hands every event on to its own subscribers, at once.
    /// </summary>
    public class EventQueue : ObservableDeprecated<IEvent>, IObserver<IEvent>
    {
        private EventTable m_table;

        public EventQueue(EventTable table)
        {
            m_table = table;
        }

        /// <summary>
        /// Records a begin or end, then hands the event on.
        /// </summary>
        public void OnNext(IEvent e)
        {
            var beginEnd = e as IBeginEndEvent;
            if (beginEnd != null) m_table.Record(beginEnd);
            PushNext(e);
        }

        public void OnError(Exception error)
        {
            Report.Warn("event source failed: {0}", error.Message);
        }

        public void OnCompleted()
        {
        }
    }
}
