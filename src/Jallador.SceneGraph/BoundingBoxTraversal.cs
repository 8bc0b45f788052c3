using Jallador.Math;

namespace Jallador.SceneGraph
{
    /// <summary>
    /// Gathers the world-space bounding box of the nodes and rules that have one.
    /// </summary>
    public class BoundingBoxTraversal : TrafoStackTraversal<IBoundingBox3d, BoundingBoxTraversal, Box3d>
    {
        public BoundingBoxTraversal(TraversalState state)
            : base(state, (it, t) => t.ToWorld(it.BoundingBox3d))
        { }

        public override Box3d DefaultResult()
        {
            return Box3d.Invalid;
        }

        public override Box3d CombineResults(Box3d left, Box3d right)
        {
            if (right.Min.X <= right.Max.X)
            {
                left.ExtendBy(right.Min);
                left.ExtendBy(right.Max);
            }
            return left;
        }

        private Box3d ToWorld(Box3d box)
        {
            if (box.Min.X > box.Max.X) return box;
            var world = Box3d.Invalid;
            var toWorld = State.TrafoStack.Peek().Forward;
            for (int i = 0; i < 8; i++)
                world.ExtendBy(toWorld.TransformPos(new V3d((i & 1) == 0 ? box.Min.X : box.Max.X, (i & 2) == 0 ? box.Min.Y : box.Max.Y, (i & 4) == 0 ? box.Min.Z : box.Max.Z)));
            return world;
        }
    }

    public static class ISgBoundingBoxExtensions
    {
        /// <summary>
        /// The world-space bounding box of the graph (invalid when nothing in it has a box).
        /// </summary>
        public static Box3d GetBoundingBox3d(this ISg sg, TraversalState state)
        {
            if (sg == null) return Box3d.Invalid;
            var traversal = new BoundingBoxTraversal(state);
            return sg.Traverse(traversal, traversal.Fun);
        }
    }
}
