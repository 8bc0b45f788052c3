/*
 * Adds a pick-ray overload for integer pixel coordinates. It also builds a six-plane view volume
 * for perspective and orthographic cameras from their Location, Forward, Up and Right. The planes
 * come in the order near, far, a Right-side pair, then an Up-side pair.
 */
using Jallador.Math;

namespace Jallador.Rendering
{
    public static class ICameraExtensions
    {
        public static Ray3d CalculatePickRay(this ICamera cam, V2i mouseCoords, V2i windowSize)
        {
            // Adding 0.5 aims at the pixel centre: pixel (10, 20) becomes (10.5, 20.5).
            return cam.CalculatePickRay((V2d)mouseCoords + 0.5, windowSize);
        }

        public static Hull3d GetHull(this PerspectiveCamera cam)
        {
            double nearDist = cam.NearDistance.Val;
            double farDist = cam.FarDistance.Val;
            // NearWidth and NearHeight already include the Window size, but the planes below are
            // symmetric about Forward, so a Window offset does not shift this hull.
            double nearWin = cam.NearWidth;
            double nearWinHeight = cam.NearHeight;
            var camPos = cam.Location;
            var camForward = cam.Forward;
            var camUp = cam.Up;
            var camRight = cam.Right;

            var hull = new Hull3d
            {
                Planes = new[] 
                {
                    new Plane3d(-camForward, camPos + camForward * nearDist),
                    new Plane3d(camForward, camPos + camForward * farDist),

                    new Plane3d(V3d.Cross(camUp, (camForward * nearDist) - ((nearWin * 0.5) * camRight)).Normalized , camPos),
                    new Plane3d(V3d.Cross((camForward * nearDist) + ((nearWin * 0.5) * camRight), camUp).Normalized , camPos),

                    new Plane3d(V3d.Cross(camForward * nearDist - (nearWinHeight * 0.5) * camUp, (camRight)).Normalized , camPos),
                    new Plane3d(V3d.Cross(camRight, (camForward * nearDist) + ((nearWinHeight * 0.5) * camUp)).Normalized, camPos)
                }
            };

            return hull;
        }

        public static Hull3d GetHull(this OrthoCamera cam)
        {
            var camPos = cam.Location;
            var camForward = cam.Forward;
            var camUp = cam.Up;
            var camRight = cam.Right;

            // Near and far points lie on the forward axis. With Width 10 the Right-side planes sit
            // 5 units either side of the near point, with outward normals ±Right, and likewise for
            // Height and ±Up. Window is not used here.
            var nearPoint = camPos + camForward * cam.NearDistance.Val;
            var farPoint = camPos + (camForward * cam.FarDistance.Val);
            var widthVector = camRight * cam.Width.Val * 0.5;
            var heightVector = camUp * cam.Height.Val * 0.5;

            var hull = new Hull3d
            {
                Planes = new[] 
                {
                        new Plane3d(-camForward, nearPoint),
                        new Plane3d(camForward, farPoint),

                        new Plane3d(-camRight, nearPoint - widthVector),
                        new Plane3d(camRight, nearPoint + widthVector),

                        new Plane3d(-camUp, nearPoint - heightVector),
                        new Plane3d(camUp, nearPoint + heightVector)
                }
            };

            return hull;
        }
    }
}
