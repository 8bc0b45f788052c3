/*
 * Exposes a DiskStore over HTTP on the loopback address: the constructor keeps the store and port,
 * then starts the listener and registers the routes, so the server is live as soon as construction
 * returns. Read handlers turn the URL-decoded type name and key into a Type and a Guid, ask the
 * store, and reply with XML, plain text or binary-coded bytes. Posted items arrive as a
 * binary-coded PersistentInstance and are decoded, saved and answered with their primary key.
 * Dispose stops the listener, and the store itself is not disposed here.
 */
using Jallador.Runtime;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Web;

namespace Jallador.Store
{
    public class DiskStoreServer : IDisposable
    {
        public int Port { get; private set; }
        
        private DiskStore Store { get; set; }

        private HttpServer Server { get; set; }

        public DiskStoreServer(DiskStore diskStore) : this(diskStore, 3141)
        {            
        }

        public DiskStoreServer(DiskStore diskStore, int port) 
        { 
            this.Store = diskStore;
            this.Port = port;

            this.Init();
        }

        private void Init()
        {
            this.Server = new HttpServer();

            this.Server.HttpListener.Prefixes.Add(String.Format("http://localhost:{0}/", this.Port));
            this.Server.HttpListener.Prefixes.Add(String.Format("http://{1}:{0}/", this.Port, System.Net.IPAddress.Loopback));

            this.Server.SwitchToNewStyle();

            this.Server.Start();

            // Each route pairs a path template with an HTTP verb, and its bracketed segments match
            // the names the handlers read from state.Query. The same template can appear twice
            // when the verbs differ, as with GET and DELETE on items/[type]/[pk].
            var routes = new[]
                {
                    new HttpServer2Route("version", Http.Verb.Get, HandlerVersionGet),
                    new HttpServer2Route("types", Http.Verb.Get, HandlerTypesGet),
                    new HttpServer2Route("items", Http.Verb.Post, HandlerItemsPost),
                    new HttpServer2Route("items/all/[pk]", Http.Verb.Get, HandlerItemsPkGet),
                    new HttpServer2Route("items/[type]", Http.Verb.Get, HandlerItemsTypeGet),
                    new HttpServer2Route("items/[type]/[pk]", Http.Verb.Get, HandlerItemsTypePkGet),
                    new HttpServer2Route("items/[type]/[pk]", Http.Verb.Delete, HandlerItemsTypePkDelete),
                    new HttpServer2Route("items/[type]/[pk]/exists", Http.Verb.Get, HandlerItemsTypeExistsGet),
                };

            this.Server.Dispatcher2.AddRoutes(routes);
        }

        private void HandlerVersionGet(HttpServerRequestInfo state)
        {
            state.Context.SendReply("DiskStoreServer Version 1.0");
        }

        private void HandlerTypesGet(HttpServerRequestInfo state)
        {
            // Lists each type the store reports by its assembly-qualified name, as
            // <types><type>…</type></types>. Type.GetType resolves such names, so clients can send
            // them back as the type segment.
            var reply =
                new XElement("types", 
                    from t in this.Store.Types
                    select new XElement("type", t.AssemblyQualifiedName));

            state.Context.SendReply(reply.ToString());
        }

        private void HandlerItemsPost(HttpServerRequestInfo state)
        {
            using (var inputStream = state.Context.Request.InputStream)
            {
                using (var ms = new MemoryStream())
                {
                    // copy stream inputstream
                    var buffer = new byte[4096];
                    int read = 0;
                    // Reads in chunks of up to 4096 bytes until Read returns 0 at the end of the
                    // stream. The last pass writes zero bytes, which changes nothing.
                    do
                    { 
                        read = inputStream.Read(buffer, 0, 4096);
                        ms.Write(buffer, 0, read);
                    } while (read > 0);

                    var o = new Object();
                    // Writing left the position at the end of the copied body, so without this
                    // rewind the decoder would see no data.
                    ms.Seek(0, SeekOrigin.Begin);
                    // The decoded object must be a PersistentInstance, or the cast below throws
                    // InvalidCastException.
                    using (var bcReader = new BinaryReadingCoder(ms, IsItemType))                                                                   
                    { 
                        bcReader.Code(ref o); 
                    }
                    var item = (PersistentInstance)o;


                    this.Store.Save(item);
                    
                    // Replies with the key the saved item carries, so the client learns the key of
                    // what it posted.
                    state.Context.SendReply(item.PrimaryKey.ToString());
                }
            }
        }

        /// <summary>
        /// The types a posted item carries: the item, its table of values, and values that are
        /// value types, arrays, lists or dictionaries.
        /// </summary>
        private static bool IsItemType(Type type)
        {
            return typeof(PersistentInstance).IsAssignableFrom(type) || type.IsValueType || type.IsArray
                || (type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(List<>) || type.GetGenericTypeDefinition() == typeof(Dictionary<,>)));
        }

        private void HandlerItemsTypeGet(HttpServerRequestInfo state)
        {
            // Type.GetType returns null for a name it cannot resolve, and that null is passed on
            // to ListPrimaryKeys. The reply repeats the decoded name, as in <pks
            // type="…"><pk>guid</pk>…</pks>.
            var typeString = HttpUtility.UrlDecode(state.Query["type"]);
            var type = Type.GetType(typeString);
            var result = this.Store.ListPrimaryKeys(type);
            var reply =
                new XElement("pks", new XAttribute("type", typeString), 
                    from pk in result
                    select new XElement("pk", pk)
                    );

            state.Context.SendReply(reply.ToString());
        }

        private void HandlerItemsPkGet(HttpServerRequestInfo state)
        {
            var pkString = HttpUtility.UrlDecode(state.Query["pk"]);
            // new Guid throws FormatException for text that is not a valid GUID, so a malformed
            // key fails before the store is consulted.
            var pk = new Guid(pkString);
            // Loads by key alone, with no type, and this is what separates this route from
            // items/[type]/[pk].
            var result = this.Store.Load(pk);
            using (var ms = new MemoryStream())
            {
                using (var bcWriter = new BinaryWritingCoder(ms))
                {
                    // The writer's using block closes before ToArray runs, so the reply holds
                    // everything the coder wrote up to its disposal.
                    bcWriter.Code(ref result);
                }

                byte[] retArray = ms.ToArray();

                state.Context.SendReply(retArray);
            }
        }

        private void HandlerItemsTypePkGet(HttpServerRequestInfo state)
        {
            var typeString = HttpUtility.UrlDecode(state.Query["type"]);
            var type = Type.GetType(typeString);
            var pkString = HttpUtility.UrlDecode(state.Query["pk"]);
            var pk = new Guid(pkString);
            // Gives the same binary reply as the key-only route, but here the store is also given
            // the type.
            var result = this.Store.Load(type, pk);
            using (var ms = new MemoryStream())
            {
                using (var bcWriter = new BinaryWritingCoder(ms))
                {
                    bcWriter.Code(ref result);
                }

                byte[] retArray = ms.ToArray();

                state.Context.SendReply(retArray);
            }
        }

        private void HandlerItemsTypePkDelete(HttpServerRequestInfo state)
        {
            var typeString = HttpUtility.UrlDecode(state.Query["type"]);
            var type = Type.GetType(typeString);
            var pkString = HttpUtility.UrlDecode(state.Query["pk"]);
            var pk = new Guid(pkString);

            this.Store.Delete(type, pk);

            // Echoes the key text as decoded from the URL rather than the parsed Guid, so its
            // format matches what the client sent.
            state.Context.SendReply(pkString);
        }

        private void HandlerItemsTypeExistsGet(HttpServerRequestInfo state)
        {
            var typeString = HttpUtility.UrlDecode(state.Query["type"]);
            var type = Type.GetType(typeString);
            var pkString = HttpUtility.UrlDecode(state.Query["pk"]);
            var pk = new Guid(pkString);

            var result = this.Store.Exists(type, pk);

            // Sends lowercase "true" or "false", where Boolean.ToString would give "True" or
            // "False".
            state.Context.SendReply(result ? "true" : "false");
        }

        public void Dispose()
        {
            this.Server.Stop();
        }
    }
}
