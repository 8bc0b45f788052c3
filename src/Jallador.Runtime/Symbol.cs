using System.Collections.Generic;

namespace Jallador.Runtime
{
    /// <summary>
    /// An interned string: one instance, with a unique id (<see cref="HashCode"/>), per distinct
    /// string, so that symbols compare by reference.
    /// </summary>
    public sealed class Symbol
    {
        private static readonly Dictionary<string, Symbol> s_table = new Dictionary<string, Symbol>();
        private readonly string m_name;
        private readonly int m_id;

        public static readonly Symbol Empty = Create("");

        private Symbol(string name, int id)
        {
            m_name = name;
            m_id = id;
        }

        /// <summary>
        /// The symbol of the given string.
        /// </summary>
        public static Symbol Create(string name)
        {
            lock (s_table)
            {
                Symbol symbol;
                if (!s_table.TryGetValue(name, out symbol))
                    s_table[name] = symbol = new Symbol(name, s_table.Count + 1);
                return symbol;
            }
        }

        /// <summary>
        /// The id of the symbol, unique per distinct string.
        /// </summary>
        public int HashCode
        {
            get { return m_id; }
        }

        public override string ToString()
        {
            return m_name;
        }
    }
}
