/*
 * Exposes a transform matrix together with its inverse as M44d values.
 */
using Jallador.Math;

namespace Jallador.Rendering
{
    public interface ITransformAttribute
    {
        M44d Transform { get; }
        M44d InverseTransform { get; }
    }
}
