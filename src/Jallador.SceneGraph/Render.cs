/*
 * Traversals that render a scene graph or prepare it for rendering, both keeping a transform
 * stack, and extension methods that start them at a node. PrepareRender can set the streaming
 * flags for one pass and then restore the earlier values.
 */
using System;

using Jallador.Math;
using Jallador.Rendering;

namespace Jallador.SceneGraph
{
    public class RenderTraversal
        : TrafoStackTraversal<IRenderable, RenderTraversal, bool>
    {
        /// <summary>
        /// Accepts any callback in place of IRenderable.Render, which the other constructor uses.
        /// </summary>
        public RenderTraversal(TraversalState state, Func<IRenderable, RenderTraversal, bool> renderFunc)
            : base(state, renderFunc)
        { }

        public RenderTraversal(TraversalState state)
            : this(state, (ir, t) => ir.Render(t))
        { }

        /// <summary>
        /// These overrides only forward to the base class.
        /// </summary>
        public override void PushTransform(Trafo3d trafo)
        {
            base.PushTransform(trafo);
        }

        public override void PushTransformNonAccumulative(Trafo3d trafo)
        {
            base.PushTransformNonAccumulative(trafo);
        }

        public override void PopTransform()
        {
            base.PopTransform();
        }
    }

    public class PrepareRenderTraversal
        : TrafoStackTraversal<IRenderable, PrepareRenderTraversal, bool>
    {
        public PrepareRenderTraversal(TraversalState state)
            : base(state, (it, t) => it.PrepareRender(t))
        { }

        /// <summary>
        /// Starts at true and combines with logical and, so a combined result stays true only while
        /// no part returns false.
        /// </summary>
        public override bool DefaultResult()
        {
            return true;
        }

        public override bool CombineResults(bool one, bool two)
        {
            return one && two;
        }
    }

    public static class ITraversalRenderableExtensions
    {
        public static bool Render(this ISg traversable, RenderTraversal traversal)
        {
            return traversable.Traverse(traversal, traversal.m_fun);
        }

        public static bool Render(this ISg traversable, TraversalState state)
        {
            return traversable.Render(new RenderTraversal(state));
        }

        public static bool PrepareRender(this ISg traversable, PrepareRenderTraversal traversal, bool startStreaming, bool waitForStreaming)
        {
            // The flags live on the traversal's state, so the old values are saved here and
            // written back after the traversal.
            var previousStartStreaming = traversal.State.Parameters.StartStreaming;
            var previousWaitForStreaming = traversal.State.Parameters.WaitForStreaming;
            traversal.State.Parameters.StartStreaming = startStreaming;
            traversal.State.Parameters.WaitForStreaming = waitForStreaming;
            var result = traversable.Traverse(traversal, traversal.m_fun);
            traversal.State.Parameters.StartStreaming = previousStartStreaming;
            traversal.State.Parameters.WaitForStreaming = previousWaitForStreaming;
            return result;
        }

        public static bool PrepareRender(this ISg traversable, PrepareRenderTraversal traversal)
        {
            // Leaves the streaming flags as they currently stand in the state.
            return traversable.Traverse(traversal, traversal.m_fun);
        }

        public static bool PrepareRender(this ISg traversable, TraversalState state, bool startStreaming, bool waitForStreaming)
        {
            return traversable.PrepareRender(new PrepareRenderTraversal(state), startStreaming, waitForStreaming);
        }

        public static bool PrepareRender(this ISg traversable, TraversalState state)
        {
            return traversable.PrepareRender(new PrepareRenderTraversal(state));
        }
    }
}
