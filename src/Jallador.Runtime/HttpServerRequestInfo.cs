using System.Collections.Generic;
using System.Net;

namespace Jallador.Runtime
{
    /// <summary>
    /// A request handed to the handler of an <see cref="HttpServer2Route"/>.
    /// </summary>
    public class HttpServerRequestInfo
    {
        private HttpListenerContext m_context;
        private Dictionary<string, string> m_query;

        internal HttpServerRequestInfo(HttpListenerContext context, Dictionary<string, string> query)
        {
            m_context = context;
            m_query = query;
        }

        /// <summary>
        /// The request and its response.
        /// </summary>
        public HttpListenerContext Context
        {
            get { return m_context; }
        }

        /// <summary>
        /// The values of the route's [name] segments, as they stand in the raw URL (not decoded).
        /// </summary>
        public Dictionary<string, string> Query
        {
            get { return m_query; }
        }
    }
}
