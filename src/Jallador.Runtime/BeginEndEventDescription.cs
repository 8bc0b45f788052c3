using System;

namespace Jallador.Runtime
{
    /// <summary>
    /// A kind of event that begins and ends (a key held, a mouse button down); the kernel's
    /// <see cref="Kernel.EventTable"/> keeps which ones are on.
    /// </summary>
    public class BeginEndEventDescription : EventDescription
    {
        public BeginEndEventDescription(string name)
            : base(name)
        {
        }

        /// <summary>
        /// The begin of this event, sent by sender.
        /// </summary>
        public IEvent CreateBegin(Guid sender)
        {
            return new BeginEndEvent<object>(this, true, null, sender);
        }

        /// <summary>
        /// The end of this event, sent by sender.
        /// </summary>
        public IEvent CreateEnd(Guid sender)
        {
            return new BeginEndEvent<object>(this, false, null, sender);
        }

        /// <summary>
        /// Hands the end of this event straight to the kernel's event queue.
        /// </summary>
        public void FireEnd(Guid sender)
        {
            Kernel.EQ.OnNext(CreateEnd(sender));
        }
    }

    /// <summary>
    /// A kind of event that begins with arguments of type T and ends.
    /// </summary>
    public class BeginEndEventDescription<T> : BeginEndEventDescription
    {
        public BeginEndEventDescription(string name)
            : base(name)
        {
        }

        /// <summary>
        /// The begin of this event with its arguments, sent by sender.
        /// </summary>
        public IEvent<T> CreateBegin(T args, Guid sender)
        {
            return new BeginEndEvent<T>(this, true, args, sender);
        }
    }
}
