/*
 * Typed traversal layer: a traversal carries the callback applied to nodes of interface
 * TInterface, plus overridable hooks for the default and combined results. The transform-free
 * variant ignores transform pushes, and the parameter variant adds one value. The aggregator
 * variant builds a deferred Func<T> that folds node contributions with a user operation.
 */
using System;
using Jallador.Algodat;
using Jallador.Control;
using Jallador.Math;
using Jallador.Rendering;
using Jallador.Rendering.Resources;

namespace Jallador.SceneGraph
{
    [Obsolete]
    public abstract class GenericTraversal<TInterface, TTraversal, TResult> : AbstractTraversal
    {
        #region Constructs

        public GenericTraversal(TraversalState state, Func<TInterface, TTraversal, TResult> fun)
            : base(state)
        {
            this.m_fun = fun;
        }

        #endregion

        #region Data

        internal Func<TInterface, TTraversal, TResult> m_fun;

        #endregion

        public Func<TInterface, TTraversal, TResult> Fun
        {
            get { return m_fun; }
        }

        public virtual TResult TransformResult(TResult result, Trafo3d trafo)
        {
            return result;
        }

        /// <summary>
        /// Used by nodes that have nothing to contribute, such as a childless attribute or a node
        /// the callback does not match.
        /// </summary>
        public virtual TResult DefaultResult()
        {
            return default(TResult);
        }

        /// <summary>
        /// By default the right-hand result wins and the left one is dropped.
        /// </summary>
        public virtual TResult CombineResults(TResult left, TResult right)
        {
            return right;
        }
    }

    [Obsolete]
    public class NoTrafoStackTraversal<TInterface, TTraversal, TResult>
        : GenericTraversal<TInterface, TTraversal, TResult>
    {
        public NoTrafoStackTraversal(TraversalState state, Func<TInterface, TTraversal, TResult> fun)
            : base(state, fun) { }

        /// <summary>
        /// Transform pushes and pops do nothing here, so the transform properties keep reflecting
        /// whatever TrafoStack already holds.
        /// </summary>
        public override void PushTransform(Trafo3d trafo) { }
        public override void PushTransformNonAccumulative(Trafo3d trafo) { }
        public override void PopTransform() { }

    }

    [Obsolete]
    public class ParameterTraversal<TInterface, TTraversal, TParameter, TResult>
        : NoTrafoStackTraversal<TInterface, TTraversal, TResult>
    {
        public TParameter Parameter;

        public ParameterTraversal(TraversalState state, Func<TInterface, TTraversal, TResult> fun, TParameter parameter)
            : base(state, fun) { Parameter = parameter; }

    }

    [Obsolete]
    public class GetAggregatorTraversal<T>
        : ParameterTraversal<IGetAggregator<T>, GetAggregatorTraversal<T>, Action, Func<T>>
    {
        public T Zero;
        public Func<T, T, T> Operation;

        /// <summary>
        /// The callback hands each matching node to its ComposeAggregation, and signal is stored as
        /// Parameter.
        /// </summary>
        public GetAggregatorTraversal(T zero, Func<T, T, T> operation, Action signal, TraversalState state)
            : base(state, (IGetAggregator<T> it, GetAggregatorTraversal<T> t) => it.ComposeAggregation(t), signal)
        {
            Operation = operation; Zero = zero;
        }

        public override Func<T> DefaultResult()
        {
            return () => Zero;
        }

        /// <summary>
        /// Combination is lazy: nothing is evaluated until the returned function is called, and
        /// then both sides are re-evaluated on every call. Example: with zero 0 and operation +,
        /// combining () =&gt; 2 and () =&gt; 3 gives a function that returns 5.
        /// </summary>
        public override Func<T> CombineResults(Func<T> fone, Func<T> ftwo)
        {
            return () => Operation(fone(), ftwo());
        }
    }

    [Obsolete]
    public static class ITraversalGetAggregatorExtensions
    {
        public static Func<T> GetAggregator<T>(this ISg traversable,
            GetAggregatorTraversal<T> traversal
        )
        {
            // Starts the traversal at this node with the traversal's own callback.
            return traversable.Traverse(traversal, traversal.Fun);
        }

        public static Func<T> GetAggregator<T>(this ISg node,
            T zero, Func<T, T, T> operation, Action signal, TraversalState state)
        {
            return node.GetAggregator(
                new GetAggregatorTraversal<T>(zero, operation, signal, state));
        }
    }
}
