/*
 * Scene-graph node that makes its preset map the traversal's current one while its child subtree
 * is traversed. It then hands both its map and the value returned by the push back to
 * PopPresetMap, so outer nodes see their own map again.
 */
using Jallador.Algodat;
using System;
using Jallador.Runtime;

namespace Jallador.SceneGraph
{
    public class PresetMapAttribute : AbstractAttribute, ITraversable
    {
        private PresetMap m_presetMap;

        #region Constructors

        public PresetMapAttribute(PresetMap presetMap, INode subNode)
            : base(subNode)
        {
            m_presetMap = presetMap;
        }
        #endregion

        #region ITraversable Members

        public TResult Traverse<TInterface, TTraversal, TResult>(TTraversal traversal, Func<TInterface, TTraversal, TResult> fun)
            where TInterface : class
            where TTraversal : GenericTraversal<TInterface, TTraversal, TResult>
        {
            var oldMap = traversal.PushPresetMap(m_presetMap);
            var result = m_child.Traverse(traversal, fun);
            traversal.PopPresetMap(m_presetMap, oldMap); 
            return result;
        }

        #endregion
    }    
}
