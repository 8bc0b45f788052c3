using System;

namespace Jallador.Runtime
{
    /// <summary>
    /// A kind of event, identified by its name; <see cref="Create"/> makes an occurrence.
    /// </summary>
    public class EventDescription
    {
        private string m_name;

        public EventDescription(string name)
        {
            m_name = name;
        }

        public string Name
        {
            get { return m_name; }
        }

        public IEvent Create(Guid sender = default(Guid))
        {
            return new Event<object>(this, null, sender);
        }

        public override string ToString()
        {
            return m_name;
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
