using System;
using System.Collections.Generic;
using System.Linq;

namespace Jallador.Runtime
{
    /// <summary>
    /// A set of distinct tag strings, kept in the order they were added; equal when they hold the same tags.
    /// The changing methods return whether the set changed.
    /// </summary>
    public class Tags : IEquatable<Tags>
    {
        private List<string> m_values = new List<string>();

        /// <summary>
        /// No tags.
        /// </summary>
        public Tags()
        {
        }

        /// <summary>
        /// The given tags (duplicates once).
        /// </summary>
        public Tags(IEnumerable<string> values)
        {
            Add(values);
        }

        /// <summary>
        /// The tags.
        /// </summary>
        public IEnumerable<string> Values
        {
            get { return m_values; }
        }

        /// <summary>
        /// Replaces the tags by the given ones.
        /// </summary>
        public bool Set(IEnumerable<string> values)
        {
            var tags = new Tags(values);
            if (Equals(tags)) return false;
            m_values = tags.m_values;
            return true;
        }

        /// <summary>Adds the tag unless it is held.</summary>
        public bool Add(string tag)
        {
            if (m_values.Contains(tag)) return false;
            m_values.Add(tag);
            return true;
        }

        public bool Add(IEnumerable<string> tags)
        {
            var changed = false;
            foreach (var tag in tags.ToArray()) changed |= Add(tag);
            return changed;
        }

        public bool Remove(string tag)
        {
            return m_values.Remove(tag);
        }

        public bool Clear()
        {
            if (m_values.Count == 0) return false;
            m_values.Clear();
            return true;
        }

        /// <summary>Whether the tag is held.</summary>
        public bool ContainsTag(string tag)
        {
            return m_values.Contains(tag);
        }

        /// <summary>
        /// The tags as one text, "a, b, c"; read back by <see cref="Parse"/>.
        /// </summary>
        public static string Format(IEnumerable<string> tags)
        {
            return string.Join(", ", tags);
        }

        /// <summary>
        /// The tags of a text separated by commas, trimmed, without empty ones.
        /// </summary>
        public static IEnumerable<string> Parse(string text)
        {
            return (text ?? "").Split(',').Select(t => t.Trim()).Where(t => t.Length > 0).ToArray();
        }

        public bool Equals(Tags other)
        {
            return other != null && m_values.Count == other.m_values.Count && m_values.All(other.m_values.Contains);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Tags);
        }

        public override int GetHashCode()
        {
            return m_values.Aggregate(0, (h, t) => h ^ t.GetHashCode());
        }
    }
}
