using System;

namespace Jallador.Runtime
{
    /// <summary>
    /// An occurrence of an <see cref="EventDescription"/>, sent by a sender.
    /// </summary>
    public interface IEvent
    {
        EventDescription Description { get; }
        Guid Sender { get; }
    }

    /// <summary>
    /// An event that carries arguments.
    /// </summary>
    public interface IEvent<T> : IEvent
    {
        T Args { get; }
    }

    internal class Event<T> : IEvent<T>
    {
        private EventDescription m_description;
        private Guid m_sender;
        private T m_args;

        public Event(EventDescription description, T args, Guid sender)
        {
            m_description = description;
            m_args = args;
            m_sender = sender;
        }

        public EventDescription Description { get { return m_description; } }

        public Guid Sender { get { return m_sender; } }

        public T Args { get { return m_args; } }
    }
}
