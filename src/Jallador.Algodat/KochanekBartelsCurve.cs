using System;
using Jallador.Math;

namespace Jallador.Algodat
{
    /// <summary>
    /// A Kochanek-Bartels spline through points at given times: a cubic Hermite curve per
    /// interval whose tangents follow tension, continuity and bias (all 0: Catmull-Rom).
    /// </summary>
    public class KochanekBartelsCurve
    {
        private double[] m_times;
        private V3d[] m_points;
        private double m_tension, m_continuity, m_bias;

        /// <summary>
        /// The curve through points[i] at times[i] (times ascending, at least one point).
        /// </summary>
        public KochanekBartelsCurve(double[] times, V3d[] points, double tension = 0.0, double continuity = 0.0, double bias = 0.0)
        {
            if (times.Length != points.Length || times.Length == 0) throw new ArgumentException("one time per point, at least one");
            m_times = times;
            m_points = points;
            m_tension = tension;
            m_continuity = continuity;
            m_bias = bias;
        }

        /// <summary>The time range [first time, last time].</summary>
        public Range1d Domain
        {
            get { return new Range1d(m_times[0], m_times[m_times.Length - 1]); }
        }

        /// <summary>
        /// The point of the curve at time t (clamped to the domain).
        /// </summary>
        public V3d Interpolant(double t)
        {
            int n = m_points.Length;
            if (n == 1 || t <= m_times[0]) return m_points[0];
            if (t >= m_times[n - 1]) return m_points[n - 1];
            int i = 0;
            while (t > m_times[i + 1]) i++;
            double s = (t - m_times[i]) / (m_times[i + 1] - m_times[i]);

            V3d p0 = m_points[System.Math.Max(i - 1, 0)], p1 = m_points[i], p2 = m_points[i + 1], p3 = m_points[System.Math.Min(i + 2, n - 1)];
            double a = 1 - m_tension, tb = 1 + m_bias, bb = 1 - m_bias, pc = 1 + m_continuity, mc = 1 - m_continuity;
            V3d d1 = (p1 - p0) * (a * tb * mc / 2) + (p2 - p1) * (a * bb * pc / 2);
            V3d d2 = (p2 - p1) * (a * tb * pc / 2) + (p3 - p2) * (a * bb * mc / 2);

            double s2 = s * s, s3 = s2 * s;
            return p1 * (2 * s3 - 3 * s2 + 1) + d1 * (s3 - 2 * s2 + s) + p2 * (3 * s2 - 2 * s3) + d2 * (s3 - s2);
        }
    }
}
