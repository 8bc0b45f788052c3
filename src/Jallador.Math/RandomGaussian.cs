using System;

namespace Jallador.Math
{
    /// <summary>
    /// Normally distributed random numbers (Box-Muller) drawn from a uniform generator.
    /// </summary>
    public class RandomGaussian
    {
        private RandomNR2 m_uniform;

        /// <summary>Draws from the given uniform generator.</summary>
        public RandomGaussian(RandomNR2 uniform)
        {
            m_uniform = uniform;
        }

        /// <summary>A sample of the normal distribution with the given mean and standard deviation.</summary>
        public double GetDouble(double mean, double stdDev)
        {
            // NextDouble lies in [0, 1), so u lies in (0, 1] and Log(u) stays finite; u = 1 gives
            // exactly mean.
            double u = 1.0 - m_uniform.UniformDoubleFull(), v = m_uniform.UniformDoubleFull();
            return mean + stdDev * System.Math.Sqrt(-2.0 * System.Math.Log(u)) * System.Math.Cos(Constant.PiTimesTwo * v);
        }
    }
}
