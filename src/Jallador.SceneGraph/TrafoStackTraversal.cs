/*
 * A traversal that keeps an accumulated transform stack and a matching clipping-info stack in its
 * state. Each push must be undone by exactly one PopTransform.
 */
using System;

using Jallador.Math;
using Jallador.Rendering;

namespace Jallador.SceneGraph
{
    public class TrafoStackTraversal<TInterface, TTraversal, TResult>
        : GenericTraversal<TInterface, TTraversal, TResult>
    {
        public TrafoStackTraversal(TraversalState state, Func<TInterface, TTraversal, TResult> fun)
            : base(state, fun)
        { }

        public override bool IsTrafoStackTraversal
        {
            get { return true; }
        }

        public override void PushTransform(Trafo3d trafo)
        {
            var accumulated = trafo * State.TrafoStack.Peek();
            var clippingInfo = State.ClippingInfo;
            // The previous clipping info is saved first. It is transformed only if valid, using
            // the new stack depth.
            State.ClippingInfoStack.Push(clippingInfo);
            if (clippingInfo.IsValid)
                State.ClippingInfo = clippingInfo.Transformed(accumulated, State.TrafoStack.Count + 1);
            State.TrafoStack.Push(accumulated);
        }

        public override void PushTransformNonAccumulative(Trafo3d trafo)
        {
            // Premultiplies by the inverse of the current top, so the accumulated entry is trafo
            // itself: (trafo * top⁻¹) * top = trafo.
            PushTransform(trafo * State.TrafoStack.Peek().Inverse);
        }

        public override void PopTransform()
        {
            State.ClippingInfo = State.ClippingInfoStack.Pop();
            State.TrafoStack.Pop();
        }
    }
}
