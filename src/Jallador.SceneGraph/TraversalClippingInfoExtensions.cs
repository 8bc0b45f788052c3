/*
 * Reads the clipping info from the traversal state and tests box corners against its fast hull.
 */
using Jallador.Math;
using Jallador.Rendering;

namespace Jallador.SceneGraph
{
    public static class TraversalClippingInfoExtensions
    {
        public static ClippingInfo ClippingInfo(this AbstractTraversal traversal)
        {
            return traversal.State.ClippingInfo;
        }

        public static bool ClippingHullIntersectsAxisAlignedBoundingBox(this AbstractTraversal traversal, V3d[] corners)
        {
            var info = traversal.State.ClippingInfo;
            // Without valid clipping info nothing gets culled, because every box counts as
            // intersecting.
            if (!info.IsValid)
            {
                return true;
            }

            return info.FastHull.IntersectsAxisAlignedBox(corners);
        }
    }
}
