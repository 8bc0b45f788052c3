using Jallador.Base;

namespace Jallador.SceneGraph
{
    /// <summary>
    /// the attribute trafo stack traversal allows you to share data on an attribute stack.
    /// </summary>
    public interface IAttributeValue<TValue>
    {
        /// <summary>
        /// Pop takes a value that Push returned as store, together with a result, and returns a
        /// result of the same type.
        /// </summary>
        TValue Push<TInterface, TTraversal, TResult>(GenericTraversal<TInterface, TTraversal, TResult> traversal)
            where TInterface : class
            where TTraversal : GenericTraversal<TInterface, TTraversal, TResult>;

        TResult Pop<TInterface, TTraversal, TResult>(GenericTraversal<TInterface, TTraversal, TResult> traversal, TValue store, TResult result)
            where TInterface : class
            where TTraversal : GenericTraversal<TInterface, TTraversal, TResult>;
    }
}
