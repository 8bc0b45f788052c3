using System;

namespace Jallador.SceneGraph
{
    /// <summary>
    /// A rule or node that takes part in the nop traversal.
    /// </summary>
    public interface INop
    {
        bool Nop(NopTraversal traversal);
    }

    /// <summary>
    /// A traversal that only creates and updates rules (and calls the rules that are <see cref="INop"/>).
    /// </summary>
    public class NopTraversal : NoTrafoStackTraversal<INop, NopTraversal, bool>
    {
        public NopTraversal(TraversalState state)
            : base(state, (it, t) => it.Nop(t))
        { }
    }

    public static class ITraversableNopExtensions
    {
        /// <summary>
        /// Runs the nop traversal; a null graph is a no-op.
        /// </summary>
        public static bool Nop(this ISg traversable, NopTraversal traversal)
        {
            return traversable == null || traversable.Traverse(traversal, traversal.Fun);
        }

        public static bool Nop(this ISg node, TraversalState state)
        {
            return node == null || node.Nop(new NopTraversal(state));
        }
    }
}
