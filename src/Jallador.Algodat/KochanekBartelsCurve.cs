using System;
using Jallador.Math;

namespace Jallador.Algodat
{
    /// <summary>
    /// A Kochanek-Bartels spline through points at given times, with tension, continuity and bias
    /// 0: a Catmull-Rom curve, one cubic Hermite curve per interval.
    /// </summary>
    public class KochanekBartelsCurve
    {
        private double[] m_times;
        private V3d[] m_points;

        /// <summary>
        /// The curve through points[i] at times[i] (times ascending, at least one point).
        /// </summary>
        public KochanekBartelsCurve(double[] times, V3d[] points)
        {
            if (times.Length != points.Length || times.Length == 0) throw new ArgumentException("one time per point, at least one");
            m_times = times;
            m_points = points;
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
            V3d d1 = (p2 - p0) * 0.5, d2 = (p3 - p1) * 0.5;

            double s2 = s * s, s3 = s2 * s;
            return p1 * (2 * s3 - 3 * s2 + 1) + d1 * (s3 - 2 * s2 + s) + p2 * (3 * s2 - 2 * s3) + d2 * (s3 - s2);
        }
    }
}
