/*
 * Finds and deletes stored objects that cannot be reached from a set of root references, using a
 * mark-and-sweep pass. EnumerateGarbage marks every listed primary key as unreached, walks foreign
 * keys breadth-first from the roots, then lazily yields what stayed unmarked; CollectGarbage
 * materializes that list and deletes each entry under timed reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jallador.Runtime;

namespace Jallador.Store
{
    public static class GarbageCollector
    {
        public static IEnumerable<LazyRef> EnumerateGarbage(this IPersistentStore store, IEnumerable<LazyRef> roots)
        {
            // One flag per stored key, grouped by type; a root or foreign key whose type or key
            // was not listed here makes the indexer throw.
            var reachableRefs = new Dictionary<Type, Dictionary<Guid, bool>>();
            foreach (var type in store.Types)
            {
                var d = new Dictionary<Guid, bool>();
                foreach (var id in store.ListPrimaryKeys(type))
                    d[id] = false;
                reachableRefs[type] = d;
            }


            var refQueue = new Queue<Tup<Type, Guid>>();
            foreach (var rt in roots)
            {
                reachableRefs[rt.Type][rt.PrimaryKey] = true;
                refQueue.Enqueue(Tup.Create(rt.Type, rt.PrimaryKey));
            }

            while (refQueue.Count > 0)
            {
                var entry = refQueue.Dequeue();
                foreach (var fk in store.Load(entry.E0, entry.E1).ForeignKeys)
                {
                    // Skipping keys already marked ends the walk on cycles and loads each
                    // reachable object only once.
                    if (reachableRefs[fk.Type][fk.PrimaryKey])
                        continue;
                    reachableRefs[fk.Type][fk.PrimaryKey] = true;
                    refQueue.Enqueue(Tup.Create(fk.Type, fk.PrimaryKey));
                }
            }

            // Sweep phase: only keys never marked are yielded, each loaded from the store only
            // when its LazyRef asks.
            foreach (var type in reachableRefs.Keys)
            {
                foreach (var entry in reachableRefs[type])
                    if (!entry.Value)
                        yield return new LazyRef(entry.Key, type, () => store.Load(type, entry.Key));
            }
        }

        public static void CollectGarbage(this IPersistentStore store, IEnumerable<LazyRef> roots)
        {
            Report.BeginTimed("garbage collection");

            Report.BeginTimed("enumerating garbage");
            // The iterator is lazy, so ToArray runs the whole mark phase inside this timer and
            // fixes the list before any Delete call.
            var garbage = store.EnumerateGarbage(roots).ToArray();
            Report.End();

            foreach (var refr in garbage)
            {
                Report.BeginTimed("deleting {0} {1}", refr.PrimaryKey, refr.Type.Name);
                store.Delete(refr.Type, refr.PrimaryKey);
                Report.End();
            }

            Report.End();
        }
    }
}
