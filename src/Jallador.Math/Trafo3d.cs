using System;

namespace Jallador.Math
{
    /// <summary>
    /// An invertible transformation: a Forward matrix and its inverse, the Backward matrix.
    /// </summary>
    public struct Trafo3d
    {
        private M44d m_forward;
        private M44d m_backward;

        /// <summary>Creates a trafo from a matrix and its inverse.</summary>
        public Trafo3d(M44d forward, M44d backward)
        {
            m_forward = forward;
            m_backward = backward;
        }

        /// <summary>The identity.</summary>
        public static readonly Trafo3d Identity = new Trafo3d(M44d.Identity, M44d.Identity);

        /// <summary>The transformation matrix.</summary>
        public M44d Forward { get { return m_forward; } }

        /// <summary>The inverse matrix.</summary>
        public M44d Backward { get { return m_backward; } }

        /// <summary>The inverse trafo (Forward and Backward swapped).</summary>
        public Trafo3d Inverse { get { return new Trafo3d(m_backward, m_forward); } }

        /// <summary>"a, then b": Forward = b.Forward * a.Forward, Backward = a.Backward * b.Backward.</summary>
        public static Trafo3d operator *(Trafo3d a, Trafo3d b)
        {
            // Forward applies a first; Backward is the inverse of that product, (bF·aF)⁻¹ = aB·bB,
            // so the two stay inverses.
            return new Trafo3d(b.m_forward * a.m_forward, a.m_backward * b.m_backward);
        }

        /// <summary>
        /// World to view: Backward has the columns (right, up, forward, location), Forward is its inverse.
        /// View space is left-handed: +x right, +y up, +z in front of the viewer.
        /// </summary>
        public static Trafo3d ViewTrafo(V3d location, V3d right, V3d up, V3d forward)
        {
            // The columns are the view axes in world space plus the location, so Backward maps
            // view to world.
            var backward = new M44d(new V4d(right.X, right.Y, right.Z, 0), new V4d(up.X, up.Y, up.Z, 0),
                                    new V4d(forward.X, forward.Y, forward.Z, 0), new V4d(location.X, location.Y, location.Z, 1));
            // rows of the inverse of the basis (right, up, forward): the cross products divided by the determinant
            var s = 1.0 / right.Dot(up.Cross(forward));
            // s is one over the determinant, and coplanar axes make it infinite. With the unit
            // axes, s = 1 and each ri equals its axis.
            V3d r0 = up.Cross(forward) * s, r1 = forward.Cross(right) * s, r2 = right.Cross(up) * s;
            // Column 3 is -ri · location: location (1, 2, 3) with the unit axes gives (-1, -2,
            // -3).
            var f = new M44d(new V4d(r0.X, r1.X, r2.X, 0), new V4d(r0.Y, r1.Y, r2.Y, 0), new V4d(r0.Z, r1.Z, r2.Z, 0),
                             new V4d(-r0.Dot(location), -r1.Dot(location), -r2.Dot(location), 1));
            return new Trafo3d(f, backward);
        }
    }
}
