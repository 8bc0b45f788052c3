using Jallador.Math;

namespace Jallador.Rendering
{
    /// <summary>
    /// A camera: projection, view trafo and picking.
    /// </summary>
    public interface ICamera
    {
        IRenderer Renderer { get; }
        M44d ProjectionTransform { get; }
        Value<double> AspectRatio { get; }
        Value<double> NearDistance { get; }
        Value<double> FarDistance { get; }

        /// <summary>
        /// The world ray through the given pixel position (y points down).
        /// </summary>
        Ray3d CalculatePickRay(V2d pixelCoords, V2i windowSize);
        V3d CalculatePointOnNearPlane(V2d pixelCoord, V2i windowSize);

        Trafo3d ViewTrafo { get; set; }
        V3d Location { get; }
        V3d Forward { get; }
        V3d Right { get; }
        V3d Up { get; }

        ICamera Clone();
    }
}
