/*
 * Contract for nodes accepting a typed traversal plus a function from interface and traversal to a
 * result, with the generic constraints making all three types match.
 */
using System;
using Jallador.Base;
using Jallador.Rendering;
using Jallador.Runtime;

namespace Jallador.SceneGraph
{
    public interface ITraversable
    {
        TResult Traverse<TInterface, TTraversal, TResult>(TTraversal traversal, System.Func<TInterface, TTraversal, TResult> fun)
            where TInterface : class
            where TTraversal : GenericTraversal<TInterface, TTraversal, TResult>;
    }
}
