namespace Jallador.Math
{
    /// <summary>
    /// A viewing frustum.
    /// </summary>
    public interface IFrustum3d
    {
        /// <summary>The eye point.</summary>
        V3d Apex { get; }

        /// <summary>The viewing direction.</summary>
        V3d Axis { get; }

        /// <summary>Distance of the near plane from the apex.</summary>
        double NearPlaneDist { get; }

        /// <summary>Distance of the far plane from the apex.</summary>
        double FarPlaneDist { get; }

        /// <summary>The outward normal of a side.</summary>
        V3d GetNormal(FrustumSide side);

        /// <summary>The eight corners: near plane, then far plane.</summary>
        V3d[] GetCorners();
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
