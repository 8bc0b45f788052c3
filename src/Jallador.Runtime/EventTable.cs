using System;
using System.Collections.Generic;

namespace Jallador.Runtime
{
    /// <summary>
    /// Which begin/end events (keys held, mouse buttons down) are on, per kind and sender.
    /// </summary>
    public class EventTable
    {
        private Dictionary<KeyValuePair<EventDescription, Guid>, Entry> m_entries = new Dictionary<KeyValuePair<EventDescription, Guid>, Entry>();

        /// <summary>
        /// The state of one begin/end event of one sender.
        /// </summary>
        public class Entry
        {
            internal bool m_isOn;

            /// <summary>True between a begin and its end.</summary>
            public bool IsOn { get { return m_isOn; } }
        }

        /// <summary>
        /// The entry of the event kind and sender (off if it never began).
        /// </summary>
        public Entry this[EventDescription description, Guid sender]
        {
            get
            {
                var key = new KeyValuePair<EventDescription, Guid>(description, sender);
                lock (m_entries)
                {
                    Entry entry;
                    if (!m_entries.TryGetValue(key, out entry)) m_entries[key] = entry = new Entry();
                    return entry;
                }
            }
        }

        /// <summary>
        /// The entry of the key and sender.
        /// </summary>
        public Entry this[Keys key, Guid sender]
        {
            get { return this[KeyEvents.Get(key), sender]; }
        }

        /// <summary>
        /// Turns the entry of a begin on, of an end off.
        /// </summary>
        internal void Record(IBeginEndEvent e)
        {
            this[e.Description, e.Sender].m_isOn = e.IsBegin;
        }
    }
}
