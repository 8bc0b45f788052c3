using System;

namespace Jallador.Runtime
{
    /// <summary>
    /// The begin or the end of a <see cref="BeginEndEventDescription"/>.
    /// </summary>
    public interface IBeginEndEvent : IEvent
    {
        /// <summary>True for the begin, false for the end.</summary>
        bool IsBegin { get; }
    }

    internal class BeginEndEvent<T> : Event<T>, IBeginEndEvent
    {
        private bool m_isBegin;

        public BeginEndEvent(EventDescription description, bool isBegin, T args, Guid sender)
            : base(description, args, sender)
        {
            m_isBegin = isBegin;
        }

        public bool IsBegin { get { return m_isBegin; } }
    }
}
