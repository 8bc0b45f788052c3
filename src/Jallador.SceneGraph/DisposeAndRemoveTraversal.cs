/*
 * Runs traversals over a scene graph that call DisposeAndRemove on each reached IDisposeAndRemove,
 * and a second traversal that hands a signal action to each reached ISetDisposeAndRemoveSignal.
 * Each traversal class fixes the callback applied to matching nodes. The extension methods build a
 * traversal from a TraversalState plus options and start it at a node. The options travel inside
 * the traversal, so every callback reads them from the traversal it receives.
 */
using System;
using System.Runtime.CompilerServices;

using Jallador.Algodat;
using Jallador.Runtime;

namespace Jallador.SceneGraph
{
	public class DisposeAndRemoveTraversal
        : NoTrafoStackTraversal<IDisposeAndRemove, DisposeAndRemoveTraversal, bool>
    {
        /// <summary>
        /// Options the traversal carries to the callbacks; public and mutable, so they can be
        /// changed between runs.
        /// </summary>
        public DisposeAndRemoveParameters Parameters;

		/// <summary>
		/// Default options: reference counts and paths off, sub scene graphs disposed. The ISg
		/// overload taking only a bool for reference counts turns paths on instead.
		/// </summary>
		public DisposeAndRemoveTraversal(TraversalState state)
            : this(state, new DisposeAndRemoveParameters { UseRefCounts = false, UsePaths = false, DisposeSubSceneGraphs = true })
		{ }

        public DisposeAndRemoveTraversal(TraversalState state,DisposeAndRemoveParameters parameters)
            : base(state, (it, t) => it.DisposeAndRemove(t))
		{
            Parameters = parameters;
		}

        /// <summary>
        /// Reports that this traversal must not create new rules while it walks.
        /// </summary>
        public override bool AllowRulesCreation
        {
            get { return false; }
        }
    }

    public static class ITraversableIDisposeAndRemoveExtensions
    {
        public static bool DisposeAndRemove(this ISg traversable, DisposeAndRemoveTraversal traversal)
        {
            // A null node counts as success (true), and nothing is traversed.
            return (traversable == null || traversable.Traverse(traversal, traversal.Fun));
        }

        public static bool DisposeAndRemove(this ISg node, TraversalState state)
        {
            return node.DisposeAndRemove(new DisposeAndRemoveTraversal(state));
        }

        public static bool DisposeAndRemove(this ISg node, TraversalState state, DisposeAndRemoveParameters parameters)
        {
            return node.DisposeAndRemove(new DisposeAndRemoveTraversal(state, parameters));
        }

        public static bool DisposeAndRemove(this ISg node, TraversalState state, bool useRefCounts)
        {
            return node.DisposeAndRemove(new DisposeAndRemoveTraversal(state, new DisposeAndRemoveParameters
            {
                UseRefCounts = useRefCounts,
                UsePaths = true,
                DisposeSubSceneGraphs = true,
            }));
        }

        public static bool DisposeAndRemove(this ISg node, TraversalState state, bool useRefCounts, bool usePaths)
        {
            return node.DisposeAndRemove(new DisposeAndRemoveTraversal(state, new DisposeAndRemoveParameters
            {
                UseRefCounts = useRefCounts,
                UsePaths = usePaths,
                DisposeSubSceneGraphs = true,
            }));
        }

        public static bool DisposeAndRemove(this ISg node, TraversalState state, bool useRefCounts, bool usePaths, bool disposeSubSceneGraphs)
        {
            return node.DisposeAndRemove(new DisposeAndRemoveTraversal(state, new DisposeAndRemoveParameters
            {
                UseRefCounts = useRefCounts,
                UsePaths = usePaths,
                DisposeSubSceneGraphs = disposeSubSceneGraphs,
            }));
        }
    }

    /// <summary>
    /// The signal action becomes the traversal's parameter, so each reached
    /// ISetDisposeAndRemoveSignal receives the same action.
    /// </summary>
    public class DisposeAndRemoveSignalTraversal
        : ParameterTraversal<ISetDisposeAndRemoveSignal, DisposeAndRemoveSignalTraversal, Action, bool>
    {
        public DisposeAndRemoveSignalTraversal(TraversalState state, Action signal)
            : base(state, (it, t) => it.SetDisposeAndRemoveSignal(t), signal)
        { }
    }

    public static class ITraversableISetDisposeAndRemoveSignalExtensions
    {
        public static bool SetDisposeAndRemoveSignal(this ISg traversable, DisposeAndRemoveSignalTraversal traversal)
        {
            return traversable.Traverse(traversal, traversal.Fun);
        }

        public static bool SetDisposeAndRemoveSignal(this ISg node, Action signal, TraversalState state)
        {
            return node.SetDisposeAndRemoveSignal(new DisposeAndRemoveSignalTraversal(state, signal));
        }
    }
}
