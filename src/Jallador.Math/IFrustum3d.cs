namespace Jallador.Math
{
    /// <summary>
    /// A viewing frustum. Only named (CameraFrustumHelper implements it); no member is called through it.
    /// </summary>
    public interface IFrustum3d
    {
    }

    /// <summary>
    /// The six sides of a frustum.
    /// </summary>
    public enum FrustumSide
    {
        /// <summary>Near side.</summary>
        Back,
        /// <summary>Far side.</summary>
        Front,
        /// <summary>Left side.</summary>
        Left,
        /// <summary>Right side.</summary>
        Right,
        /// <summary>Bottom side.</summary>
        Bottom,
        /// <summary>Top side.</summary>
        Top
    }
}
