/*
 * Counts its own re-enqueued runs and prints a frames-per-second estimate every 101 runs, until
 * Stop ends the re-enqueuing.
 */
using System;
using Jallador.Runtime;
using Jallador.Util;

namespace Jallador.Commands
{
    public class MeasureFramerate : ICommand
    {
        bool m_resume = true;

        HighPerfTimer m_timer = new HighPerfTimer();
        long m_frames = 0;

        public double Fps
        {
            get 
            {
                // Runs since the last timer restart per elapsed second, e.g. 101 runs in 0.5 s
                // give 202.
                return m_frames/m_timer.DurationRunning;
            }
        }

        public void Do(CommandQueue sender)
        {
            if (m_timer.IsRunning == false)
                m_timer.Start();

            if (m_resume)
            {
                if (++m_frames > 100)
                {
                    Console.WriteLine("{0} fps", Fps);
                    m_frames = 0;
                    // Restarting with the count keeps each reading to one window.
                    m_timer.Start();
                }
                
                Kernel.NeedProcessing = true;
                sender.Enqueue(this);
            }
        }

        public void Stop()
        {
            m_resume = false;
        }

    }
}
