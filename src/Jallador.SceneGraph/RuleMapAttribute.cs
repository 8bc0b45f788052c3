/*
 * Scene-graph node that makes its rule map the traversal's current one while its child subtree is
 * traversed. It then passes both its map and the value returned by the push to PopRuleMap, so
 * rules set here apply only below this node.
 */
using Jallador.Algodat;
using System;
using Jallador.Runtime;

namespace Jallador.SceneGraph
{
    public class RuleMapAttribute : AbstractAttribute, ITraversable
    {
        private RuleMap m_ruleMap;

        #region Constructors

        public RuleMapAttribute(RuleMap ruleMap, INode subNode)
            : base(subNode)
        {
            m_ruleMap = ruleMap;
        }
        #endregion

        #region ITraversable Members

        public TResult Traverse<TInterface, TTraversal, TResult>(TTraversal traversal, Func<TInterface, TTraversal, TResult> fun)
            where TInterface : class
            where TTraversal : GenericTraversal<TInterface, TTraversal, TResult>
        {
            var oldMap = traversal.PushRuleMap(m_ruleMap);
            var result = m_child.Traverse(traversal, fun);
            traversal.PopRuleMap(m_ruleMap, oldMap);
            return result;
        }

        #endregion
    }    
}
