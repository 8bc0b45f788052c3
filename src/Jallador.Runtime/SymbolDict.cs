using System.Collections.Generic;

namespace Jallador.Runtime
{
    /// <summary>
    /// A dictionary keyed by <see cref="Symbol"/>.
    /// </summary>
    public class SymbolDict<TValue> : Dictionary<Symbol, TValue>
    {
    }
}
