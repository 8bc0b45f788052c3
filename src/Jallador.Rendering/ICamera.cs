using Jallador.Math;

namespace Jallador.Rendering
{
    /// <summary>
    /// A camera: projection, view trafo and picking.
    /// </summary>
    public interface ICamera
    {
        Value<double> AspectRatio { get; }
        Value<double> NearDistance { get; }
        Value<double> FarDistance { get; }

        /// <summary>
        /// The world ray through the given pixel position (y points down).
        /// </summary>
        Ray3d CalculatePickRay(V2d pixelCoords, V2i windowSize);

        Trafo3d ViewTrafo { set; }
    }
}
