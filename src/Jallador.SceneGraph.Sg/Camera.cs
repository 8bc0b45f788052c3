using System;
using System.Collections.Generic;
using Jallador.Rendering;

namespace Jallador.SceneGraph.Sg
{
    /// <summary>
    /// A camera node: its child is traversed with this camera, whose view trafo follows the
    /// controllable view trafo.
    /// </summary>
    public class Camera : ISg
    {
        private ICamera m_projection;
        private ControllableViewTrafo m_viewTrafo;
        private ISg m_child;

        public Camera(ICamera projection, ControllableViewTrafo viewTrafo)
        {
            m_projection = projection;
            m_viewTrafo = viewTrafo;
        }

        /// <summary>
        /// The projection (and pick rays) of the camera.
        /// </summary>
        public ICamera Projection
        {
            get { return m_projection; }
        }

        /// <summary>
        /// Where the camera stands and looks; navigation changes it.
        /// </summary>
        public ControllableViewTrafo ViewTrafo
        {
            get { return m_viewTrafo; }
        }

        /// <summary>
        /// The graph seen through this camera.
        /// </summary>
        public ISg Child
        {
            get { return m_child; }
            set { m_child = value; }
        }

        public IEnumerable<INode> SubNodes
        {
            get { if (m_child != null) yield return m_child; }
        }

        public TResult Traverse<TInterface, TTraversal, TResult>(TTraversal traversal, Func<TInterface, TTraversal, TResult> fun)
            where TInterface : class
            where TTraversal : GenericTraversal<TInterface, TTraversal, TResult>
        {
            if (m_child == null) return traversal.DefaultResult();
            m_projection.ViewTrafo = m_viewTrafo.Trafo;
            var outer = traversal.State.Camera;
            traversal.State.Camera = m_projection;
            var result = m_child.Traverse(traversal, fun);
            traversal.State.Camera = outer;
            return result;
        }
    }
}
