// Stand-in for a resource cache of the Direct3D renderer's resource manager: the stand-in renderer
// uploads nothing, so the cache holds no resources.
using System.Collections.Generic;

namespace Jallador.Rendering.StandIn
{
    public class StandInResourceCache : IResourceCache
    {
        private string m_name;
        private List<IResource> m_resources = new List<IResource>();

        public StandInResourceCache(string name)
        {
            m_name = name;
        }

        /// <summary>
        /// The cache's name and the number of resources it holds.
        /// </summary>
        public string Statistics { get { return string.Format("{0}: {1} resources", m_name, m_resources.Count); } }

        /// <summary>
        /// Frees the resources no one holds, which are all that it holds.
        /// </summary>
        public void Collect()
        {
            m_resources.Clear();
        }
    }
}
