using System;

namespace Jallador.Math
{
    /// <summary>
    /// A uniform random number generator; each instance gets its own seed.
    /// </summary>
    public class RandomNR2
    {
        /// <summary>
        /// A Guid-derived seed keeps instances made at the same moment apart. UniformDoubleClosed
        /// divides Next's maximum, int.MaxValue - 1, by itself, so it reaches 1.0.
        /// </summary>
        private Random m_random = new Random(Guid.NewGuid().GetHashCode());

        /// <summary>An int in [0, n).</summary>
        public int UniformInt(int n) { return m_random.Next(n); }

        /// <summary>A double in [0, 1] (both ends included).</summary>
        public double UniformDoubleClosed() { return m_random.Next() / (double)(int.MaxValue - 1); }

        /// <summary>A double in [0, 1).</summary>
        public double UniformDoubleFull() { return m_random.NextDouble(); }
    }
}
