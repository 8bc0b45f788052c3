/*
 * Runs a traversal that calls DisposeResources on scene-graph parts implementing
 * IDisposeResources, carries the resources to dispose inside the traversal, and does not allow new
 * rules to be created.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Jallador.Algodat;
using Jallador.Runtime;

namespace Jallador.SceneGraph
{
	public class DisposeResourcesTraversal
        : NoTrafoStackTraversal<IDisposeResources, DisposeResourcesTraversal, bool>
    {
        /// <summary>
        /// Holds the caller's sequence by reference; the callbacks read it from the traversal.
        /// </summary>
        public readonly IEnumerable<object> Resources;

		public DisposeResourcesTraversal(TraversalState state, IEnumerable<object> resources)
            : base(state, (it, t) => it.DisposeResources(t))
		{
            Resources = resources;
		}

        public override bool AllowRulesCreation
        {
            get { return false; }
        }
    }

    public static class ITraversableIDisposeResourcesExtensions
    {
        public static bool DisposeResources(this ISg traversable, DisposeResourcesTraversal traversal)
        {
            // A null node yields true without any traversal.
            return (traversable == null || traversable.Traverse(traversal, traversal.Fun));
        }

        public static bool DisposeResources(this ISg node, TraversalState state, IEnumerable<object> resources)
        {
            return node.DisposeResources(new DisposeResourcesTraversal(state, resources));
        }
    }
}
