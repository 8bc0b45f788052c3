using System;
using System.Net;

namespace Jallador.Runtime
{
    /// <summary>
    /// An HTTP server over <see cref="System.Net.HttpListener"/>: add the prefixes, switch to the
    /// route dispatcher (<see cref="SwitchToNewStyle"/>), add routes to <see cref="Dispatcher2"/>, start.
    /// Requests are handled on pool threads.
    /// </summary>
    public class HttpServer
    {
        private HttpListener m_httpListener = new HttpListener();
        private HttpServer2Dispatcher m_dispatcher2;

        /// <summary>
        /// The listener; add its prefixes before <see cref="Start"/>.
        /// </summary>
        public HttpListener HttpListener
        {
            get { return m_httpListener; }
        }

        /// <summary>
        /// The route dispatcher; null until <see cref="SwitchToNewStyle"/>.
        /// </summary>
        public HttpServer2Dispatcher Dispatcher2
        {
            get { return m_dispatcher2; }
        }

        /// <summary>
        /// Hands requests to the routes of <see cref="Dispatcher2"/> (without it every request gets 404).
        /// </summary>
        public void SwitchToNewStyle()
        {
            // Calling this again keeps the existing dispatcher and its routes.
            if (m_dispatcher2 == null) m_dispatcher2 = new HttpServer2Dispatcher();
        }

        /// <summary>
        /// Starts listening.
        /// </summary>
        public void Start()
        {
            m_httpListener.Start();
            // Only one accept is pending at a time. Each callback arms the next one before
            // handling its own request, so requests run in parallel on pool threads.
            m_httpListener.BeginGetContext(OnContext, null);
        }

        /// <summary>
        /// Stops listening and closes the listener.
        /// </summary>
        public void Stop()
        {
            // Close also disposes the listener, so this server cannot be started again.
            m_httpListener.Close();
        }

        private void OnContext(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = m_httpListener.EndGetContext(result);
                m_httpListener.BeginGetContext(OnContext, null);
            }
            catch (Exception)
            {
                if (m_httpListener.IsListening)   // one request failed: go on accepting
                    try { m_httpListener.BeginGetContext(OnContext, null); } catch (Exception) { }
                return; // stopped, or that request failed
            }
            // The dispatcher is read once, so a concurrent SwitchToNewStyle cannot change it
            // between the check and the call.
            var dispatcher = m_dispatcher2;
            if (dispatcher != null) dispatcher.Dispatch(context);
            else HttpServer2Dispatcher.Fail(context, 404);
        }
    }
}
