using System;

namespace Jallador.Math
{
    /// <summary>
    /// A rotation, stored as a unit quaternion (W; X, Y, Z).
    /// </summary>
    public struct Rot3d
    {
        /// <summary>Quaternion elements.</summary>
        public double W, X, Y, Z;

        /// <summary>The right-handed rotation about axis by angle radians; the axis is normalised here (callers pass non-unit axes).</summary>
        public Rot3d(V3d axis, double angle)
        {
            // Half angles give a unit quaternion; angle 0 gives W = 1, the identity, and a zero
            // axis gives NaN.
            var a = axis.Normalized * System.Math.Sin(angle * 0.5);
            W = System.Math.Cos(angle * 0.5);
            X = a.X;
            Y = a.Y;
            Z = a.Z;
        }

        /// <summary>Composition: (a * b).TransformDir(v) = a.TransformDir(b.TransformDir(v)).</summary>
        public static Rot3d operator *(Rot3d a, Rot3d b)
        {
            // This is the Hamilton product, so b is applied first, then a.
            return new Rot3d
            {
                W = a.W * b.W - a.X * b.X - a.Y * b.Y - a.Z * b.Z,
                X = a.W * b.X + a.X * b.W + a.Y * b.Z - a.Z * b.Y,
                Y = a.W * b.Y + a.Y * b.W + a.Z * b.X - a.X * b.Z,
                Z = a.W * b.Z + a.Z * b.W + a.X * b.Y - a.Y * b.X
            };
        }

        /// <summary>Rotates the direction v.</summary>
        public V3d TransformDir(V3d v)
        {
            return M33d.Transform((M33d)this, v);
        }

        /// <summary>The rotation matrix.</summary>
        public static explicit operator M33d(Rot3d r)
        {
            double w = r.W, x = r.X, y = r.Y, z = r.Z;
            // This holds for unit quaternions only. For example, the Z axis and angle π/2 give M01
            // = -1 and M10 = 1, turning XAxis into YAxis.
            return new M33d(
                1 - 2 * (y * y + z * z), 2 * (x * y - w * z), 2 * (x * z + w * y),
                2 * (x * y + w * z), 1 - 2 * (x * x + z * z), 2 * (y * z - w * x),
                2 * (x * z - w * y), 2 * (y * z + w * x), 1 - 2 * (x * x + y * y));
        }
    }
}
