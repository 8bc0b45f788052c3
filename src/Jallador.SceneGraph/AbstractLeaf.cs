/*
 * Base for scene-graph nodes without children. Enumeration yields nothing. A traversal hands the
 * node to the callback when it implements the requested interface, and otherwise returns the
 * traversal's default result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Jallador.Algodat;
using Jallador.Runtime;

namespace Jallador.SceneGraph
{
    [Obsolete]
    public abstract class AbstractLeaf : ISg
    {
        #region INode members

        public IEnumerable<INode> SubNodes
        {
            get { return Enumerable.Empty<INode>(); }
        }
        #endregion

        #region ITraversable members

        public TResult Traverse<TInterface, TTraversal, TResult>(
                TTraversal traversal, Func<TInterface, TTraversal, TResult> fun)
            where TInterface : class
            where TTraversal : GenericTraversal<TInterface, TTraversal, TResult>
        {
            var a = this as TInterface;
            if (a != null)
            {
                return fun(a, traversal);
            }

            return traversal.DefaultResult();
        }
        #endregion
    }
}
