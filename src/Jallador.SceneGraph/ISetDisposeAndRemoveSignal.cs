/*
 * Contract for nodes answering a dispose-and-remove signal traversal with a bool.
 */
namespace Jallador.SceneGraph
{
    public interface ISetDisposeAndRemoveSignal
    {
        bool SetDisposeAndRemoveSignal(DisposeAndRemoveSignalTraversal t);
    }
}
