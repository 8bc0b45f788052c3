namespace Jallador.Algodat
{
    /// <summary>
    /// Named objects of a traversal (renderer, forms, states, tasks ...); lookups fall back to the parent map.
    /// </summary>
    public class EnvironmentMap : InheritedDictionary<string, object>
    {
        public EnvironmentMap()
            : base(null)
        {
        }

        /// <summary>
        /// Gets the value of the key if there is one of type T.
        /// </summary>
        public bool TryGetValueOfType<T>(string key, out T value)
        {
            object o;
            if (TryGetValue(key, out o) && o is T)
            {
                value = (T)o;
                return true;
            }
            value = default(T);
            return false;
        }
    }
}
