using Jallador.Runtime;

namespace Jallador.Rendering
{
    /// <summary>
    /// Class to help compute frames per second
    /// </summary>
    public class FpsHelper
    {
        #region Constructor

        /// <summary>
        /// Init.
        /// </summary>
        /// <param name="refreshRateInSeconds">Number of seconds to wait between updates of the FPS</param>
        /// <param name="numberOfSecondsToSmoothFpsOver">Number of seconds to smooth FPS over</param>
        public FpsHelper(
            double refreshRateInSeconds = 1.0,
            double numberOfSecondsToSmoothFpsOver = 1.0
            )
        {
            Requires.That(refreshRateInSeconds > 0.0);
            // Keeps the smoothing factor at most 1 when an update fires on schedule.
            Requires.That(numberOfSecondsToSmoothFpsOver >= refreshRateInSeconds);
            
            m_timer = new System.Diagnostics.Stopwatch();
            m_timer.Start();
            m_lastTimeInSeconds = 0.0;
            m_refreshRateInSeconds = refreshRateInSeconds;
            m_numberOfSecondsToSmoothFpsOver = numberOfSecondsToSmoothFpsOver;
            m_fps = 0;
            m_deltaFrameCount = 0;
        }

        #endregion

        #region Functions

        /// <summary>
        /// Should be called once per frame.
        /// </summary>
        public void Perform()
        {
            // Counts this frame before the check so it is included.
            ++m_deltaFrameCount;

            // Uses whole milliseconds, so time resolution is 1 ms.
            double timeInSecondsSinceLastUpdate = (m_timer.ElapsedMilliseconds * 0.001) - m_lastTimeInSeconds;

            if (timeInSecondsSinceLastUpdate >= m_refreshRateInSeconds)
            {
                // recompute fps
                double instantFps = m_deltaFrameCount / timeInSecondsSinceLastUpdate;
                double factor = timeInSecondsSinceLastUpdate / m_numberOfSecondsToSmoothFpsOver;
                // Capped so a long stall never gives the old value a negative weight.
                if (factor > 1.0)
                {
                    factor = 1.0;
                }
                // Exponential smoothing weighted by elapsed time; the int cast truncates. Example:
                // window 4s, 1s elapsed, factor 0.25, old 60, instant 40 gives 55. Since m_fps
                // starts at 0, the value ramps up over several updates.
                m_fps = (int)((m_fps * (1.0 - factor)) + (instantFps * factor));
                m_lastTimeInSeconds = (m_timer.ElapsedMilliseconds * 0.001);
                m_deltaFrameCount = 0;
                Report.Line("{0} fps", m_fps);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Get current fps.
        /// </summary>
        public int Fps { get { return m_fps; } }

        /// <summary>
        /// Get current fps in formatted manner.
        /// </summary>
        public string FormattedFps { get { return string.Format("{0} fps", m_fps); } }

        #endregion

        #region Private

        private System.Diagnostics.Stopwatch    m_timer;
        private double  m_lastTimeInSeconds;
        private int     m_fps;
        private double  m_refreshRateInSeconds;
        private double  m_numberOfSecondsToSmoothFpsOver;
        private int     m_deltaFrameCount;

        #endregion
    }
}
