/*
 * Extends the trafo stack traversal with one public, mutable parameter field, which the
 * constructor sets after passing the state and function on to the base.
 */
using System;

namespace Jallador.SceneGraph
{
    /// <summary>
    /// a trafo stack traversal carrying an additional parameter.
    /// </summary>
    public class ParameterTrafoStackTraversal<TInterface, TTraversal, TParameter, TResult> : TrafoStackTraversal<TInterface, TTraversal, TResult>
    {
        public TParameter Parameter;

        public ParameterTrafoStackTraversal(TraversalState state, Func<TInterface, TTraversal, TResult> fun, TParameter parameter)
            : base(state, fun)
        {
            Parameter = parameter;
        }
    }
}
