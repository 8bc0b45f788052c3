using System.IO;
using System.Net;
using System.Text;

namespace Jallador.Runtime
{
    /// <summary>
    /// HTTP requests of a client, and the replies of an <see cref="HttpServer"/>.
    /// </summary>
    public static class Http
    {
        /// <summary>
        /// The HTTP methods routes answer.
        /// </summary>
        public enum Verb
        {
            Get,
            Post,
            Delete
        }

        /// <summary>
        /// Posts the body to the URL; the response is the caller's to close.
        /// </summary>
        public static WebResponse Post(string url, string contentType, byte[] body)
        {
            var request = WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = contentType;
            using (var stream = request.GetRequestStream()) stream.Write(body, 0, body.Length);
            return request.GetResponse();
        }

        /// <summary>
        /// Sends a DELETE request to the URL; the response is the caller's to close.
        /// </summary>
        public static WebResponse Delete(string url)
        {
            var request = WebRequest.Create(url);
            request.Method = "DELETE";
            return request.GetResponse();
        }

        /// <summary>
        /// The body of the response as text; closes the response.
        /// </summary>
        public static string GetResponseAsString(this WebResponse response)
        {
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream()))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// Replies the text (UTF-8) and closes the response.
        /// </summary>
        public static void SendReply(this HttpListenerContext context, string text)
        {
            context.SendReply(Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// Replies the bytes and closes the response.
        /// </summary>
        public static void SendReply(this HttpListenerContext context, byte[] data)
        {
            context.Response.ContentLength64 = data.Length;
            context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.Close();
        }
    }
}
