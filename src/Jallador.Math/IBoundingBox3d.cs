namespace Jallador.Math
{
    /// <summary>
    /// Something with an axis-aligned bounding box.
    /// </summary>
    public interface IBoundingBox3d
    {
        /// <summary>The bounding box.</summary>
        Box3d BoundingBox3d { get; }
    }
}
