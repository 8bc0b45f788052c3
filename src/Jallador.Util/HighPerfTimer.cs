using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Jallador.Util
{
    /// <summary>
    /// performance critical timer more precise than using Win32 timeGetTime API..
    /// </summary>
    public class HighPerfTimer
    {
        private long m_startTime, m_stopTime;
        private long m_freq;
        private bool m_running;

        // Use this extern to measure intervals
        [DllImport("Kernel32.dll")]
        private static extern bool QueryPerformanceCounter(out long lpPerformanceCount);

        // Use this extern to find out the clock frequency
        [DllImport("Kernel32.dll")]
        private static extern bool QueryPerformanceFrequency(out long lpFrequency);

        public HighPerfTimer()
        {
            m_startTime = m_stopTime = 0;
            m_freq = 0;

            // get high performance frequency using kernel API..
            if (QueryPerformanceFrequency(out m_freq) == false)
            {
                // high-performance counter not supported
                throw new Win32Exception();
            }
        }

        public long Start()
        {
            // Start the timer
            m_running = true;
            QueryPerformanceCounter(out m_startTime);
            return m_startTime;
        }

        public long Stop()
        {
            // Stop the timer
            QueryPerformanceCounter(out m_stopTime);
            m_running = false;
            return m_stopTime;
        }

        public double Duration
        {
            get { return (double)(m_stopTime - m_startTime) / (double)m_freq; }
        }

        public double DurationRunning
        {
            get
            {
                long stopTime;
                QueryPerformanceCounter(out stopTime);
                return (double)(stopTime - m_startTime) / (double)m_freq;
            }
        }

        public long Frequency
        {
            get { QueryPerformanceFrequency(out m_freq); return m_freq; }
        }

        public bool IsRunning
        {
            get { return m_running; }
        }
    }

}
