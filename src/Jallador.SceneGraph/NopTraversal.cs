namespace Jallador.SceneGraph
{
    /// <summary>
    /// What the nop traversal calls: nothing implements it, the traversal only creates and updates rules.
    /// </summary>
    public interface INop
    {
    }

    /// <summary>
    /// A traversal that only creates and updates rules.
    /// </summary>
    public class NopTraversal : NoTrafoStackTraversal<INop, NopTraversal, bool>
    {
        public NopTraversal(TraversalState state)
            : base(state, (it, t) => true)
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
