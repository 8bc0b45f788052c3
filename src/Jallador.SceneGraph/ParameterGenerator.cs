/*
 * Random value sources: each generator holds a function that GetNewValue calls for every fresh
 * value. The int, double and bool subclasses build that function from a uniform range, a Gaussian,
 * or a probability, using their own RandomNR2 instance.
 */
using System;
using System.Linq;

using Jallador.Algodat;
using Jallador.Math;

namespace Jallador.SceneGraph
{
    #region ParameterGenerator

    public abstract class ParameterGenerator<T>
    {
        /// <summary>
        /// Every constructor of the subclasses here sets it. Replacing it changes the distribution
        /// of all later draws.
        /// </summary>
        protected Func<T> m_parameterGeneratorFunc;

        public T GetNewValue()
        {
            return m_parameterGeneratorFunc();
        }

        public void SetValueGeneratorFunction(Func<T> parameterFunc)
        {
            m_parameterGeneratorFunc = parameterFunc;
        }
    }

    #endregion

    public class IntParameterGenerator : ParameterGenerator<int>
    {
        private RandomNR2 m_rnd = new RandomNR2();

        //standard is an uniformly distributed random number between 0 and 100 (both inclusive)
        public IntParameterGenerator()
        {
            SetUniformDistribution(new Range1i(0, 100));
        }

        public IntParameterGenerator(Range1i uniformRange)
        {
            SetUniformDistribution(uniformRange);
        }

        public IntParameterGenerator(double mean, double standardDeviation)
        {
            SetGaussianDistribution(mean, standardDeviation);
        }

        public void SetUniformDistribution(Range1i range)
        {
            // Draws among range.Size + 1 values and shifts by range.Min, so for the default range
            // 0..100 the results run from 0 to 100 inclusive.
            m_parameterGeneratorFunc = () => (m_rnd.UniformInt(range.Size + 1) + range.Min);
        }

        public void SetGaussianDistribution(double mean, double standardDeviation)
        {
            // Each draw wraps the shared m_rnd in a new RandomGaussian and converts the double
            // with ToInt.
            m_parameterGeneratorFunc = () => ((new RandomGaussian(m_rnd)).GetDouble(mean, standardDeviation)).ToInt();
        }
    }

    public class DoubleParameterGenerator : ParameterGenerator<double>
    {
        private RandomNR2 m_rnd = new RandomNR2();

        //standard is an uniformly distributed random number between 0 and 1 (both inclusive)
        public DoubleParameterGenerator()
        {
            SetUniformDistribution(new Range1d(0, 1));
        }

        public DoubleParameterGenerator(Range1d uniformRange)
        {
            SetUniformDistribution(uniformRange);
        }

        public DoubleParameterGenerator(double mean, double standardDeviation)
        {
            SetGaussianDistribution(mean, standardDeviation);
        }

        public void SetUniformDistribution(Range1d range)
        {
            // Scales a UniformDoubleClosed draw by the range size and shifts it by Min: for the
            // range 2..6, a draw of 0.25 gives 3.
            m_parameterGeneratorFunc = () => (m_rnd.UniformDoubleClosed() * range.Size + range.Min);
        }

        public void SetGaussianDistribution(double mean, double standardDeviation)
        {
            m_parameterGeneratorFunc = () => (new RandomGaussian(m_rnd)).GetDouble(mean, standardDeviation);
        }
    }

    public class BoolParameterGenerator : ParameterGenerator<bool>
    {
        private RandomNR2 m_rnd = new RandomNR2();

        //standard is a 50/50 distribution of true and false
        public BoolParameterGenerator()
        {
            SetProbability(0.5);
        }

        public BoolParameterGenerator(double probability)
        {
            SetProbability(probability);
        }

        public void SetProbability(double probability)
        {
            // Compares a fresh uniform draw with the probability; with 0.5, only draws below 0.5
            // give true.
            m_parameterGeneratorFunc = () => (m_rnd.UniformDoubleFull() < probability);
        }
    }

}
