/*
 * Moves a ControllableViewTrafo along two Kochanek-Bartels curves, one giving the camera location
 * and one its look-at point. The extension method only builds the command. Each Do samples both
 * curves at the time elapsed since its first call, writes the two results and re-enqueues itself
 * on the queue that ran it. It ends once the elapsed time passes the later end of the two curve
 * domains, or after Dispose.
 */
using System;

namespace Jallador.Rendering
{
    public static class CameraFollowsPathCmdExtensions
    {
        public static Jallador.Runtime.ICommand FollowPathCmd(this ControllableViewTrafo self, Jallador.Algodat.KochanekBartelsCurve pathLocation, Jallador.Algodat.KochanekBartelsCurve pathLookAt)
        {
            return new CameraFollowsPathCmd(self, pathLocation, pathLookAt);
        }


    }

    public class CameraFollowsPathCmd : Jallador.Runtime.ICommand, IDisposable
    {
        private bool m_disposed = false;
        private ControllableViewTrafo m_viewTrafo;
        private Jallador.Algodat.KochanekBartelsCurve m_pathLocation;
        private Jallador.Algodat.KochanekBartelsCurve m_pathLookAt;
        private Jallador.Math.Range1d m_tRange;
        /// <summary>
        /// NegativeInfinity marks "not started"; the first Do replaces it with WorldTime.T, so t
        /// counts from 0 at that call.
        /// </summary>
        private double m_t0 = Double.NegativeInfinity;

        public CameraFollowsPathCmd(ControllableViewTrafo viewTrafo, Jallador.Algodat.KochanekBartelsCurve pathLocation, Jallador.Algodat.KochanekBartelsCurve pathLookAt)
        {
            m_viewTrafo = viewTrafo;
            m_pathLocation = pathLocation;
            m_pathLookAt = pathLookAt;
            m_tRange = new Jallador.Math.Range1d(
                Jallador.Math.Fun.Min(pathLocation.Domain.Min, pathLookAt.Domain.Min),
                Jallador.Math.Fun.Max(pathLocation.Domain.Max, pathLookAt.Domain.Max));
        }

        #region ICommand

        public void Do(Jallador.Runtime.CommandQueue sender)
        {
            if (m_disposed) { return; }

            if (m_t0 == Double.NegativeInfinity)
            {
                m_t0 = WorldTime.T;
            }

            double t = WorldTime.T - m_t0;

            // Returning without Enqueue ends the command; e.g. domains [0,4] and [0,6] give a
            // range max of 6, so both curves are sampled until 6 seconds have elapsed.
            if (t > m_tRange.Max)
            {
                return;
            }

            var loc = m_pathLocation.Interpolant(t);
            var look = m_pathLookAt.Interpolant(t);

            m_viewTrafo.Location.Val = loc;
            m_viewTrafo.LookAt.Val = look;

            sender.Enqueue(this);
        }
        #endregion

        #region IDisposable

        public void Dispose()
        {
            m_disposed = true;
        }

        #endregion
    }
}
