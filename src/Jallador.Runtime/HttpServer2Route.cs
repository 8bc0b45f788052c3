using System;
using System.Collections.Generic;

namespace Jallador.Runtime
{
    /// <summary>
    /// A route of <see cref="HttpServer2Dispatcher"/>: a path pattern of '/'-separated segments, where
    /// a segment "[name]" captures the request's segment under that name, a verb and a handler.
    /// </summary>
    public class HttpServer2Route
    {
        private string[] m_segments;
        private Http.Verb m_verb;
        private Action<HttpServerRequestInfo> m_handler;

        /// <summary>
        /// A route for requests of the given verb whose path matches the pattern (e.g. "items/[type]").
        /// </summary>
        public HttpServer2Route(string pattern, Http.Verb verb, Action<HttpServerRequestInfo> handler)
        {
            m_segments = pattern.Trim('/').Split('/');
            m_verb = verb;
            m_handler = handler;
        }

        internal Action<HttpServerRequestInfo> Handler
        {
            get { return m_handler; }
        }

        /// <summary>
        /// The captured segments if the method and path segments match the route, else null.
        /// </summary>
        internal Dictionary<string, string> Match(string httpMethod, string[] path)
        {
            if (path.Length != m_segments.Length
                || !string.Equals(httpMethod, m_verb.ToString(), StringComparison.OrdinalIgnoreCase)) return null;
            var query = new Dictionary<string, string>();
            for (int i = 0; i < path.Length; i++)
            {
                var segment = m_segments[i];
                if (segment.StartsWith("[") && segment.EndsWith("]")) query[segment.Substring(1, segment.Length - 2)] = path[i];
                else if (segment != path[i]) return null;
            }
            return query;
        }
    }
}
