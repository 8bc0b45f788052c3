/*
 * Contract for nodes handling a dispose-resources traversal, returning a bool.
 */
namespace Jallador.SceneGraph
{
    public interface IDisposeResources
    {
        bool DisposeResources(DisposeResourcesTraversal t);
    }
}
