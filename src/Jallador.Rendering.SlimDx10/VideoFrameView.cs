/*
 * A render view with no window of its own: it snapshots finished frames from a render-to-texture
 * target. Each Flush copies either the target's depth image or its colour image into a cached
 * field. It then raises OnUpdated with that image, and the Image property returns the same
 * snapshot until the next Flush. Begin and End only toggle a running flag.
 */
using System;
using System.Windows.Forms;


using Jallador.Math;

namespace Jallador.Rendering.SlimDx10
{
    public class VideoFrameView : IRenderView
    {
        #region VideoFrameArgs

        public class VideoFrameArgs : EventArgs
        {
            public System.Drawing.Image Image;

            public VideoFrameArgs(System.Drawing.Image data)
            {
                Image = data;
            }
        }

        #endregion

        #region Construction/Destruction

        /// <summary>
        /// Only stores the size, as doubles, and the frame source. Nothing is created or read from
        /// the target until the first Flush.
        /// </summary>
        public VideoFrameView(int width, int height, IRenderToTextureTarget renderTargetSource)
        {
            m_source = renderTargetSource;
            m_width = width;
            m_height = height;
        }

        #endregion

        #region Fields

        double m_width;
        double m_height;

        public EventHandler<VideoFrameArgs> OnUpdated;

        IRenderToTextureTarget m_source;

        System.Drawing.Image m_cachedImage;

        public System.Drawing.Image Image { get { return m_cachedImage; } }

        bool m_running;

        #endregion

        #region IRenderView Members

        public void Begin()
        {
            m_running = true;
        }

        public void End()
        {
            m_running = false;
        }

        public object RenderControl
        {
            // There is no window control behind this view, so callers get null here.
            get { return null; }
        }

        public void Flush()
        {
            // m_captureDepth picks the depth buffer image; when it is false, the colour image is
            // taken.
            if (m_captureDepth)
            {
                m_cachedImage = m_source.DepthImage;
            }
            else
            {
                m_cachedImage = m_source.Image;
            }
            // Handlers receive the same Image instance that the Image property returns afterwards.
            if (OnUpdated != null) OnUpdated(this, new VideoFrameArgs(m_cachedImage));
        }

        public void SetFullscreen(bool fullscreen, V2i resolution)
        {
            // Fullscreen switching is not available for this view and always throws.
            throw new NotSupportedException();
        }

        public IRenderTarget RenderTarget
        {
            get { return m_source; }
        }

        #region OnSizeChanged

        public event EventHandler OnChangedSize;

        #endregion

        #endregion

        #region Depth fields

        bool m_captureDepth;

        #endregion
    }
}
