/*
 * Dictionary from preset name to Preset that traversals install per subtree; Copy builds a new
 * dictionary with the same entries, so adding or removing entries in the copy leaves the original
 * unchanged.
 */
using Jallador.Algodat;
using Jallador.Runtime;
using System.Collections.Generic;

namespace Jallador.SceneGraph
{
    public class PresetMap : Dictionary<string, Preset>
    {
        #region Constructors
        public PresetMap()
            : base()
        {
        }

        public PresetMap(PresetMap presetMap)
            : base(presetMap)
        {
        }
        #endregion

        #region Methods
        public PresetMap Copy()
        {
            return new PresetMap(this);
        }
        #endregion
    }
}
