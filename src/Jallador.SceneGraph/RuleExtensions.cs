/*
 * Disposes a rule through a default DisposeAndRemoveTraversal, with reference counts and paths
 * off.
 */
namespace Jallador.SceneGraph
{
    public static class RuleExtensions
    {
        public static bool Dispose(this IRule rule, TraversalState state)
        {
            return rule.DisposeAndRemove(new DisposeAndRemoveTraversal(state));
        }
    }
}
