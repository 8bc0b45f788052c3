/*
 * Contract for nodes handling a dispose-and-remove traversal, returning a bool.
 */
namespace Jallador.SceneGraph
{
    public interface IDisposeAndRemove
    {
        bool DisposeAndRemove(DisposeAndRemoveTraversal t);
    }
}
