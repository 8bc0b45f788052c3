/*
 * Instance whose values fall back to a named preset: a lookup checks the instance's own entries,
 * then the preset the traversal state maps PresetName to, then a default. PresetName is itself
 * stored as an entry, and Identifier is the key RuleMap reads by reflection.
 */
using Jallador.Algodat;
using Jallador.Runtime;

namespace Jallador.SceneGraph
{
    public class PresetInstance : Instance
    {
        public new const string Identifier = "PresetInstance";
        
        public static class Properties
        {
            public const string PresetName = "PresetName";
        }

        public string PresetName 
        { 
            get { return Get<string>(Properties.PresetName); } 
            set { this[Properties.PresetName] = value; }
        }

        #region Constructors

        public PresetInstance(string presetName) : base(Identifier) { PresetName = presetName; }

        #endregion

        #region Methods

        /// <summary>
        /// A stored value is cast straight to T, so a stored value of another type fails the cast
        /// instead of falling back to the preset; an unknown preset name yields defaultValue.
        /// </summary>
        public T Get<T>(string key, TraversalState state, T defaultValue)
        {
            object value;
            if (TryGetValue(key, out value))
            {
                return (T)value;
            }
            else
            {
                Preset preset;
                if (!state.PresetMap.TryGetValue(PresetName, out preset))
                    return defaultValue;

                return preset.Get<T>(key, defaultValue);
            }
        }
        
        public T Get<T>(string key, TraversalState state)
        {
            return Get(key, state, default(T));
        }

        /// <summary>
        /// Indexes the map directly, so unlike Get there is no fallback when PresetName is missing.
        /// </summary>
        public Preset GetActivePreset(TraversalState state)
        {
            return state.PresetMap[PresetName];
        }

        #endregion
    }

}
