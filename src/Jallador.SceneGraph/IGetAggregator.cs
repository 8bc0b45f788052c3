using System;

namespace Jallador.SceneGraph
{
    /// <summary>
    /// general aggregation traversal. does not leave stateCtx in original state when terminated (no bracketed traversal)
    /// </summary>
    public interface IGetAggregator<T>
    {
       /// <summary>
       /// Returns a Func rather than a value, so evaluation can wait until the caller invokes it.
       /// </summary>
       Func<T> ComposeAggregation(GetAggregatorTraversal<T> traversal);
    }
}
