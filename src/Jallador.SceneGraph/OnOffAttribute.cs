/*
 * Single-child node that switches its sub-graph on or off by its boolean Value.
 */
using System;
using Jallador.Algodat;
using Jallador.Runtime;

namespace Jallador.SceneGraph
{
    [Obsolete]
    public class OnOffAttribute : Attribute<bool>, ITraversable
    {
        public OnOffAttribute(bool enabled, ISg child) : base(enabled, child) { }

        #region ITraversable Members

        public new TResult Traverse<TInterface, TTraversal, TResult>(
            TTraversal traversal, Func<TInterface, TTraversal, TResult> fun)
            where TInterface : class
            where TTraversal : GenericTraversal<TInterface, TTraversal, TResult>
        {
            // When Value is false the child is skipped and the default result is returned. Unlike
            // the base method, this node is never handed to fun itself.
            if (Value && m_child != null)
                return m_child.Traverse(traversal, fun);
            return traversal.DefaultResult();
        }

        #endregion
    }
}
