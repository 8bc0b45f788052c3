using System;

namespace Jallador.Runtime
{
    /// <summary>
    /// A kind of event, identified by the instance; <see cref="Create"/> makes an occurrence.
    /// </summary>
    public class EventDescription
    {
        /// <summary>
        /// A new kind of event; the name only labels it in the code and is not kept.
        /// </summary>
        public EventDescription(string name)
        {
        }

        public IEvent Create(Guid sender = default(Guid))
        {
            return new Event<object>(this, null, sender);
        }
    }

    /// <summary>
    /// A kind of event with arguments of type T.
    /// </summary>
    public class EventDescription<T> : EventDescription
    {
        public EventDescription(string name)
            : base(name)
        {
        }

        public IEvent<T> Create(T args, Guid sender = default(Guid))
        {
            return new Event<T>(this, args, sender);
        }
    }
}
