using System.Collections.Generic;

namespace Jallador.SceneGraph
{
    /// <summary>
    /// A node of the scene graph.
    /// </summary>
    public interface INode
    {
        IEnumerable<INode> SubNodes { get; }
    }

    /// <summary>
    /// A scene-graph node that traversals walk through.
    /// </summary>
    public interface ISg : INode, ITraversable
    {
    }

    /// <summary>
    /// A named semantic node.
    /// </summary>
    public interface IInstance
    {
    }

    /// <summary>
    /// A processing port that others read from.
    /// </summary>
    public interface IProcessingOutput<T> : IProcessingData<T>
    {
    }

    public static class INodeExtensions
    {
        /// <summary>
        /// The node and all nodes below it, depth first.
        /// </summary>
        public static IEnumerable<INode> DepthFirst(this INode node)
        {
            yield return node;
            foreach (var sub in node.SubNodes)
                if (sub != null)
                    foreach (var n in sub.DepthFirst()) yield return n;
        }
    }
}
