/*
 * Captures six square images around the camera position as a cube map, one face per pass of the
 * command queue. The first Do creates a size-by-size render-to-texture target, levels the view,
 * saves that pose in a separate trafo and hands the target to SetTargetFun. Each later Do stores
 * the target's current Image as the next face, restores the saved pose, turns toward the following
 * face and re-enqueues itself. After the sixth image the array goes to the result callback, the
 * restore callback runs and the command stops.
 */
using System;
using System.Drawing;
using Jallador.Math;

namespace Jallador.Rendering
{
    public class CreateCubeMapCmd : Jallador.Runtime.ICommand, IDisposable
    {
        private bool m_disposed = false;
        private IRenderToTextureTarget m_target;
        private IRenderer m_renderer;
        private ControllableViewTrafo m_viewTrafo;
        private int m_size;
        private C4f m_backgroundColor;

        private Action<IRenderToTextureTarget> m_setTargetFun;
        private Action<Image[]> m_resultFun;
        private Action m_restoreCameraAndTargetFun;

        /// <summary>
        /// Number of faces stored; it also picks the turn for the next face and reaches 6 when all
        /// are taken.
        /// </summary>
        private int m_nextFaceIndex = 0;
        private Image[] m_result;
        /// <summary>
        /// Saved copy of the leveled pose; each face starts from it because the turn calls change
        /// the trafo cumulatively.
        /// </summary>
        private ControllableViewTrafo m_viewTrafoStatic;

        public CreateCubeMapCmd(IRenderer renderer, ControllableViewTrafo viewTrafo, int size, C4f backgroundColor, Action<IRenderToTextureTarget> SetTargetFun, Action<Image[]> ResultCubeMapImagesFun, Action RestoreCameraAndTargetFun)
        {
            m_renderer = renderer;
            m_viewTrafo = viewTrafo;
            m_size = size;
            m_backgroundColor = backgroundColor;
            m_setTargetFun = SetTargetFun;
            m_resultFun = ResultCubeMapImagesFun;
            m_restoreCameraAndTargetFun = RestoreCameraAndTargetFun;
        }

        #region ICommand

        public void Do(Jallador.Runtime.CommandQueue sender)
        {
            if (m_disposed) { return; }

            if (m_target == null)
            {
                m_result = new Image[6];
                m_target = m_renderer.CreateRenderToTextureTarget(m_size, m_size);
                m_target.BackgroundColor = m_backgroundColor;
                m_target.CopyToImage = true;
                
                m_viewTrafo.LevelViewingDirection();

                m_viewTrafoStatic = new ControllableViewTrafo();
                m_viewTrafoStatic.Location.Val = m_viewTrafo.Location.Val;
                m_viewTrafoStatic.Forward.Val = m_viewTrafo.Forward.Val;
                m_viewTrafoStatic.Sky.Val = m_viewTrafo.Sky.Val;

                m_setTargetFun(m_target);

                sender.Enqueue(this);

            }
            else
            {
                m_result[m_nextFaceIndex++] = m_target.Image;

                m_viewTrafo.Location.Val = m_viewTrafoStatic.Location.Val;
                m_viewTrafo.Forward.Val = m_viewTrafoStatic.Forward.Val;
                m_viewTrafo.Sky.Val = m_viewTrafoStatic.Sky.Val;
                // Face 0 is the leveled forward view; faces 1 to 3 turn right one, two and three
                // times, and faces 4 and 5 turn right once and then up or down.
                switch (m_nextFaceIndex)
                {
                    case 1:
                        m_viewTrafo.TurnRight90Degrees();
                        break;
                    case 2:
                        m_viewTrafo.TurnRight90Degrees();
                        m_viewTrafo.TurnRight90Degrees();
                        break;
                    case 3:
                        m_viewTrafo.TurnRight90Degrees();
                        m_viewTrafo.TurnRight90Degrees();
                        m_viewTrafo.TurnRight90Degrees();
                        break;
                    case 4:
                        m_viewTrafo.TurnRight90Degrees();
                        m_viewTrafo.TurnUp90Degrees();
                        break;
                    case 5:
                        m_viewTrafo.TurnRight90Degrees();
                        m_viewTrafo.TurnDown90Degrees();
                        break;
                    default:
                        m_resultFun(m_result);
                        m_restoreCameraAndTargetFun();
                        return;
                }
                sender.Enqueue(this);
            }

        }
        #endregion

        #region IDisposable

        /// <summary>
        /// Only sets a flag; the next Do then returns without re-enqueueing, and neither callback
        /// runs.
        /// </summary>
        public void Dispose()
        {
            m_disposed = true;
        }

        #endregion
    }
}
