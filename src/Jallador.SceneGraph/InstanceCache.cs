/*
 * Caches instance values under a short symbol and under that symbol paired with a path's last
 * segment. Every Add registers the path key and lists it per symbol, and values added without a
 * path are also shared under the bare symbol. Lookups try the path key before the shared entry.
 * Deletes remove one path entry or release a shared value by reference count, clearing all of its
 * path keys when the count runs out.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

using Jallador.Runtime;
using Jallador.Base;
#endregion

namespace Jallador.SceneGraph
{
    public class InstanceCache
    {
        /// <summary>
        /// Lookup outcome, with three combinations produced: found and ready, found but needing
        /// initialization, or not found and needing initialization.
        /// </summary>
        public struct InstanceCacheResult
        {
            public readonly bool RuleExists;
            public readonly bool InitializationRequired;

            public InstanceCacheResult(bool ruleExists, bool initializationRequired)
            {
                RuleExists = ruleExists;
                InitializationRequired = initializationRequired;
            }
        }

        Dictionary<InstanceKey, InstanceValue> m_pathMap;
        SymbolDict<InstanceValue> m_commonMap;
        /// <summary>
        /// Holds the path keys for each short key, so releasing a shared value can remove every one
        /// of them.
        /// </summary>
        SymbolDict<List<InstanceKey>> m_keysMap;

        public InstanceCache()
        {
            m_pathMap = new Dictionary<InstanceKey, InstanceValue>();
            m_commonMap = new SymbolDict<InstanceValue>(false);
            m_keysMap = new SymbolDict<List<InstanceKey>>(false);
        }

        public void Add(Symbol shortKey, StringPath path, bool usePath, InstanceValue value)
        {
            // Only the last path segment goes into the key, so two paths ending alike under one
            // short key collide, and Dictionary.Add then throws.
            var key = new InstanceKey(shortKey, path.LastPath);

            m_pathMap.Add(key, value);
            List<InstanceKey> keys;
            if (m_keysMap.TryGetValue(shortKey, out keys)) keys.Add(key);
            else m_keysMap.Add(shortKey, new List<InstanceKey>() { key });

            if (!usePath)
                m_commonMap.Add(shortKey, value);
        }

        public bool Del(Symbol shortKey, StringPath path, bool usePath, bool useRefCount, out InstanceValue removedItem)
        {
            var key = new InstanceKey(shortKey, path.LastPath);

            removedItem = null;

            if (usePath)
            {
                if (m_pathMap.TryGetValue(key, out removedItem))
                {
                    m_pathMap.Remove(key);
                    m_keysMap[shortKey].Remove(key);
                    // Drops the emptied list so the short key no longer reports any path entries.
                    if (m_keysMap[shortKey].Count == 0) m_keysMap.Remove(shortKey);

                    return true;
                }

                return false;
            }


            // common mode...
            if (!m_commonMap.TryGetValue(shortKey, out removedItem))
            {
                // With no shared value, all path entries for the short key are removed and true is
                // returned while removedItem stays null.
                List<InstanceKey> keys = null;

                // no item found! try to find weak instance keys...
                if (m_keysMap.TryGetValue(shortKey, out keys))
                {
                    foreach (var k in keys)
                        m_pathMap.Remove(k);

                    m_keysMap.Remove(shortKey);

                    return true;
                }

                return false;
            }

            // Example: a count of 2 with useRefCount drops to 1, returns false and keeps
            // everything, while without useRefCount the count becomes 0 and the value is released
            // at once.
            removedItem.ReferenceCount = useRefCount ? removedItem.ReferenceCount - 1 : 0;

            if (removedItem.ReferenceCount <= 0)
            {
                m_commonMap.Remove(shortKey);

                foreach (var k in m_keysMap[shortKey])
                    m_pathMap.Remove(k);

                m_keysMap.Remove(shortKey);

                return true;
            }
            
            return false;
        }

        public InstanceCacheResult TryGetValue(Symbol shortInstanceKey, InstanceKey instanceKey, bool usePath, out InstanceValue value)
        {
            // first try to find cached instance for given instance path...
            if (m_pathMap.TryGetValue(instanceKey, out value))
            {
                return new InstanceCacheResult(ruleExists: true, initializationRequired: false);
            }

            if (usePath)
            {
                return new InstanceCacheResult(ruleExists: false, initializationRequired: true);
            }


            // A shared value was found, but initialization is still flagged because the path
            // lookup above missed.
            if (m_commonMap.TryGetValue(shortInstanceKey, out value))
                return new InstanceCacheResult(ruleExists: true, initializationRequired: true); 

            return new InstanceCacheResult(ruleExists: false, initializationRequired: true); 
        }

        public void TransferToPathCache(Symbol shortKey, InstanceValue instanceValue, StringPath stringPath)
        {
            InstanceKey key = new InstanceKey(shortKey, stringPath.LastPath);
            m_pathMap.Add(key, instanceValue);
            // Requires an earlier Add for shortKey, because the key list is read through the
            // indexer.
            m_keysMap[shortKey].Add(key);

            // Each transfer adds one reference, so the shared value outlasts one more counted
            // delete.
            instanceValue.ReferenceCount++;
        }


        /// <summary>
        /// Calls to this overload are dropped unless REPORT_STATS is defined.
        /// </summary>
        [Conditional("REPORT_STATS")]
        void ReportStats(string headerText)
        {
            Report.Line("[InstanceCache] {0} (pm {1}, cm {2}, km: {3})",
                headerText, m_pathMap.Count, m_commonMap.Count, m_keysMap.Count);
        }

        public void ReportStats()
        {
            Report.Begin("[InstanceCache] (pm {0}, cm {1}, km: {2})",
                m_pathMap.Count, m_commonMap.Count, m_keysMap.Count);

            // Prints one line per rule type with the number of path entries holding it.
            m_pathMap.GroupBy(x => x.Value.Rule.GetType()).Run(x => 
                Report.Line("Count={0} Type={1}", x.Count(), x.Key.ToString())
            );

            Report.End();
        }
    }
}
