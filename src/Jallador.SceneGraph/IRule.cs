using Jallador.Base;

namespace Jallador.SceneGraph
{
    /// <summary>Base interface for all rule classes.</summary>
    public interface IRule : IDisposeAndRemove
    {
        /// <summary>Sets initial values.</summary>
        void InitForPath(AbstractTraversal t);

        /// <summary>Uses a traversal to check which object is currently active and return the sgNode that is to be traversed next.</summary>
        ISg SetParameters(AbstractTraversal t);
    }
}
