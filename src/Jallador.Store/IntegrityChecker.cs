/*
 * Yields a lazy reference to each key the store lists for a type but whose Load returns null,
 * timing every load.
 */
using System.Collections.Generic;
using Jallador.Runtime;

namespace Jallador.Store
{
    public static class IntegrityChecker
    {
        public static IEnumerable<LazyRef> CheckIntegrity(this IPersistentStore store)
        {
            foreach (var type in store.Types)
                foreach (var pk in store.ListPrimaryKeys(type))
                {
                    Report.BeginTimed("checking {0} {1}", pk, type);
                    var pi = store.Load(type, pk);
                    Report.End();
                    if (pi == null)
                        yield return new LazyRef(pk, type, () => store.Load(type, pk));
                }
        }
    }
}
