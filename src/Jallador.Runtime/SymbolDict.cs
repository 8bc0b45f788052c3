using System.Collections.Generic;

namespace Jallador.Runtime
{
    /// <summary>
    /// A dictionary keyed by <see cref="Symbol"/>.
    /// </summary>
    public class SymbolDict<TValue> : Dictionary<Symbol, TValue>
    {
        public SymbolDict()
        {
        }

        /// <summary>
        /// The flag is accepted for compatibility; keys are unique either way.
        /// </summary>
        public SymbolDict(bool stackDuplicateKeys)
        {
        }

        public bool Contains(Symbol key)
        {
            return ContainsKey(key);
        }
    }
}
