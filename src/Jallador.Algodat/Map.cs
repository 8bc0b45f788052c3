using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Jallador.Runtime;

namespace Jallador.Algodat
{
    /// <summary>
    /// A typed string-to-object table, the base of scene-graph instances; saved field by field.
    /// </summary>
    public class Map : IFieldCodeable
    {
        protected Dictionary<string, object> m_ht = new Dictionary<string, object>();
        protected string m_typeName;
        protected Symbol m_typeNameAsSymbol;

        /// <summary>
        /// The culture numbers are read and written with.
        /// </summary>
        public static IFormatProvider CultureIO = CultureInfo.InvariantCulture;

        public Map()
        {
        }

        public Map(string typeName)
        {
            m_typeName = typeName;
            m_typeNameAsSymbol = Symbol.Create(typeName);
        }

        /// <summary>
        /// A copy of the source with the given entries replaced.
        /// </summary>
        public Map(Map source, Dictionary<string, object> overrides)
            : this(source.m_typeName)
        {
            foreach (var entry in source.m_ht) m_ht[entry.Key] = entry.Value;
            if (overrides != null) foreach (var entry in overrides) m_ht[entry.Key] = entry.Value;
        }

        public string TypeName
        {
            get { return m_typeName; }
        }

        public object this[string key]
        {
            get { return m_ht[key]; }
            set { m_ht[key] = value; }
        }

        /// <summary>
        /// The value of the key, or default(T) when the map does not hold it.
        /// </summary>
        public T Get<T>(string key)
        {
            object value;
            return m_ht.TryGetValue(key, out value) ? (T)value : default(T);
        }

        /// <summary>
        /// The keys the map holds.
        /// </summary>
        public IEnumerable<string> Keys
        {
            get { return m_ht.Keys; }
        }

        public bool Contains(string key)
        {
            return m_ht.ContainsKey(key);
        }

        public bool TryGetValue(string key, out object value)
        {
            return m_ht.TryGetValue(key, out value);
        }

        /// <summary>
        /// Saves the map to the file with <see cref="Storage.Save"/>; disposing the returned handle
        /// cancels a write not yet done.
        /// </summary>
        public IDisposable Save(string fileName, Priority priority, WaitMode waitMode, StorageMode mode,
            CancellationToken cancellationToken, Action onFinished)
        {
            return Storage.Save(this, fileName, priority, waitMode, mode, cancellationToken, onFinished);
        }

        public IEnumerable<FieldCoder> GetFieldCoders()
        {
            return new[]
            {
                new FieldCoder(0, "TypeName", (c, o) =>
                {
                    var map = (Map)o;
                    c.Code(ref map.m_typeName);
                    map.m_typeNameAsSymbol = map.m_typeName == null ? null : Symbol.Create(map.m_typeName);
                }),
                new FieldCoder(1, "Values", (c, o) => c.Code(ref ((Map)o).m_ht)),
            };
        }
    }
}
