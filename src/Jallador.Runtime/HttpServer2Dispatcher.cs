using System;
using System.Collections.Generic;
using System.Net;

namespace Jallador.Runtime
{
    /// <summary>
    /// Hands each request of an <see cref="HttpServer"/> to the first of its routes that matches it,
    /// in the order they were added; routes match the raw (undecoded) URL path.
    /// </summary>
    public class HttpServer2Dispatcher
    {
        private List<HttpServer2Route> m_routes = new List<HttpServer2Route>();

        /// <summary>
        /// Adds the routes after those already there.
        /// </summary>
        public void AddRoutes(IEnumerable<HttpServer2Route> routes)
        {
            lock (m_routes) m_routes.AddRange(routes);
        }

        /// <summary>
        /// Runs the handler of the first matching route; replies 404 if none matches, 500 if it throws.
        /// </summary>
        internal void Dispatch(HttpListenerContext context)
        {
            var path = context.Request.RawUrl.Split('?')[0].Trim('/').Split('/');
            HttpServer2Route[] routes;
            lock (m_routes) routes = m_routes.ToArray();
            foreach (var route in routes)
            {
                var query = route.Match(context.Request.HttpMethod, path);
                if (query == null) continue;
                try
                {
                    route.Handler(new HttpServerRequestInfo(context, query));
                }
                catch (Exception e)
                {
                    Report.Warn("HttpServer: {0} {1} failed: {2}", context.Request.HttpMethod, context.Request.RawUrl, e.Message);
                    Fail(context, 500);
                }
                return;
            }
            Fail(context, 404);
        }

        internal static void Fail(HttpListenerContext context, int statusCode)
        {
            try
            {
                context.Response.StatusCode = statusCode;
                context.Response.Close();
            }
            catch (Exception)
            {
                // the reply was already sent
            }
        }
    }
}
