/*
 * Tests DiskStore and its HTTP front: saving, loading, listing, deleting, export and import with
 * merging, lazy saves, hooks and events, DiskStoreServer routes, RemoteStore, bulk helpers,
 * recursive listing through foreign keys, garbage collection, integrity checks and blobs. Each
 * test works in fresh temporary folders from NewDir, which Dispose removes after that test. Writes
 * can still be pending after Save returns, so tests list keys through Keys before they check the
 * disk. The server tests pick a free loopback port and dispose the server inside the test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using Jallador.Runtime;
using Jallador.SceneGraph;
using Jallador.Store;
using Xunit;

namespace Jallador.Tests
{
    public class StoreTests : IDisposable
    {
        /// <summary>A stored node referring to child nodes (nested: its type name holds a '+').</summary>
        public class Node : PersistentInstance
        {
            /// <summary>
            /// The parameterless constructor leaves the node without a primary key, which Save
            /// rejects.
            /// </summary>
            public Node() : base("Node") { }
            public Node(string text, params Node[] children) : base("Node", Guid.NewGuid())
            {
                this["Text"] = text;
                // Children are stored only as their primary keys.
                this["Children"] = children.Select(c => c.PrimaryKey).ToArray();
            }
            public string Text { get { return Get<string>("Text"); } }
            public override IEnumerable<LazyRef> ForeignKeys
            {
                // Each stored child key becomes a LazyRef that loads the child from this node's
                // store when it is resolved.
                get { return Get<Guid[]>("Children").Select(pk => new LazyRef(pk, typeof(Node), () => Store.Load(typeof(Node), pk))); }
            }
        }

        /// <summary>
        /// Every folder handed out by NewDir, deleted in Dispose.
        /// </summary>
        private List<string> m_dirs = new List<string>();

        private string NewDir()
        {
            // The folder is only named here; the store creates it when needed.
            var dir = Path.Combine(Path.GetTempPath(), "jallador-store-" + Guid.NewGuid().ToString("N"));
            m_dirs.Add(dir);
            return dir;
        }

        public void Dispose()
        {
            // Up to 20 tries with 50 ms pauses, so a locked folder gets about a second to be
            // released.
            foreach (var dir in m_dirs)
                for (int i = 0; i < 20 && Directory.Exists(dir); i++)
                    try { Directory.Delete(dir, true); }
                    catch (IOException) { System.Threading.Thread.Sleep(50); }   // an asynchronous save still writing
        }

        static int FreePort()
        {
            // Port 0 lets the system choose a free port; the listener is stopped again so the
            // server can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static Guid[] Keys(IPersistentStore store)
        {
            return store.ListPrimaryKeys(typeof(Node)).OrderBy(k => k).ToArray();   // also waits for pending saves
        }

        static Guid[] Sorted(params Guid[] keys) { return keys.OrderBy(k => k).ToArray(); }

        [Fact]
        public void DiskStoreSavesLoadsListsAndDeletes()
        {
            var dir = NewDir();
            var store = new DiskStore(dir);
            var a = new Node("a");
            Assert.Null(store.Load(a.PrimaryKey));   // the miss is remembered ...
            store.Save(a);
            Assert.Same(a, store.Load(a.PrimaryKey));   // ... and forgotten by the save
            Assert.Same(a, store.Load<Node>(a.PrimaryKey));
            Assert.Same(store, a.Store);
            Assert.True(store.Exists(typeof(Node), a.PrimaryKey));
            Assert.Equal(new[] { a.PrimaryKey }, Keys(store));
            Assert.Contains(typeof(Node), store.Types);
            Assert.Throws<ArgumentException>(() => store.Save(new Node()));   // no primary key

            var fresh = new DiskStore(dir);   // reads the disk
            var loaded = fresh.Load<IPersistentInstance>(a.PrimaryKey);
            Assert.NotSame(a, loaded);
            Assert.Equal("a", ((Node)loaded).Text);
            Assert.Same(loaded, fresh.Load(typeof(PersistentInstance), a.PrimaryKey));   // the abstract base gets no folder of its own
            Assert.True(fresh.Exists(typeof(PersistentInstance), a.PrimaryKey));
            fresh.Delete(typeof(Node), a.PrimaryKey);
            Assert.False(fresh.Exists(typeof(Node), a.PrimaryKey));
            Assert.Null(fresh.Load(typeof(Node), a.PrimaryKey));
            Assert.Empty(Keys(fresh));
            Assert.Empty(fresh.ListPrimaryKeys(typeof(byte[])));   // its files have no extension; the type info file is no key
        }

        [Fact]
        public void ExportAndImportMergeExistingItems()
        {
            var source = new DiskStore(NewDir());
            var target = new DiskStore(NewDir());
            var a = new Node("a");
            var b = new Node("b");
            source.Save(a, b);
            // The target already holds a different item under a's key, which sets up a conflict
            // for the import.
            target.Save(new Node("old") { PrimaryKey = a.PrimaryKey });
            Assert.Null(target.Load<Node>(b.PrimaryKey));
            Assert.Equal(1, target.Count<Node>());
            var export = NewDir();
            source.Export<Node>(export);
            // The merge action receives the target's item first and the imported one second, so a
            // becomes "old+a"; b has no conflict and is imported unchanged.
            target.SetOnImportMergeAction<Node>((mine, theirs) => new Node(((Node)mine).Text + "+" + ((Node)theirs).Text) { PrimaryKey = mine.PrimaryKey });
            target.Import(export);
            Assert.Equal("old+a", target.Load<Node>(a.PrimaryKey).Text);
            Assert.Equal("b", target.Load<Node>(b.PrimaryKey).Text);
            Assert.Equal(Sorted(a.PrimaryKey, b.PrimaryKey), Keys(target));

            var again = new DiskStore(NewDir());
            // A trailing separator on the import folder is accepted.
            again.Import(export + Path.DirectorySeparatorChar);
            Assert.Equal("b", again.Load<Node>(b.PrimaryKey).Text);

            var pending = NewDir();
            Directory.CreateDirectory(pending);
            for (int round = 0; round < 8; round++)   // exporting right after saving waits for the pending write
            {
                var c = new Node("c" + round);
                // A 4 MiB payload (1 << 22 bytes) makes the write long enough that the export
                // follows a write still in progress.
                c["Data"] = new byte[1 << 22];
                source.Save(c);
                source.Export<Node>(pending, c.PrimaryKey);
                // Exports are laid out as folder, canonical type name, then key with a .bin
                // extension.
                Assert.True(File.Exists(Path.Combine(pending, typeof(Node).GetCanonicalName(), c.PrimaryKey + ".bin")));
            }
        }

        [Fact]
        public void LazySavesWaitForPerformLazySaveAndDeletedOnesAreDropped()
        {
            var store = new DiskStore(NewDir());
            var a = new Node("a");
            var b = new Node("b");
            // While Node is subscribed for lazy saves, Save only caches the item: Load returns it,
            // but nothing is listed on disk. A lazily saved item deleted before PerformLazySave is
            // never written.
            using (store.SubscripeTypeForLazySave(typeof(Node)))
            {
                store.Save(a, b);
                Assert.Same(a, store.Load<Node>(a.PrimaryKey));   // before its write
                Assert.Empty(Keys(store));
                store.Delete(typeof(Node), b.PrimaryKey);
                Assert.Null(store.Load<Node>(b.PrimaryKey));
                store.PerformLazySave();
            }
            Assert.Equal(new[] { a.PrimaryKey }, Keys(store));
        }

        [Fact]
        public void HooksAndEventsReportStoreOperations()
        {
            var dir = NewDir();
            var store = new DiskStore(dir);
            var events = new List<EventDescription>();
            var saved = new List<PrimaryKey>();
            // Every store operation reports its description, so two saves and one listing give
            // three events in that order.
            store.Subscribe(e => events.Add(e.Description));
            var a = new Node("a");
            // The saved hook lives only inside the using block, so the second save is not
            // reported.
            using (store.SubscribeOnSaved<Node>(saved.Add)) store.Save(a);
            store.Save(a);
            Assert.Equal(typeof(Node), Assert.Single(saved).Type);
            Keys(store);
            Assert.Equal(new EventDescription[] { DiskStore.Events.Save, DiskStore.Events.Save, DiskStore.Events.ListPrimaryKeys }, events);

            var fresh = new DiskStore(dir);
            var onLoad = new List<PersistentInstance>();
            // The load action receives the very instance that Load returns.
            fresh.SetOnLoadAction<Node>(onLoad.Add);
            Assert.Same(fresh.Load<Node>(a.PrimaryKey), Assert.Single(onLoad));
        }

        [Fact]
        public void ServerAnswersOnLocalhostAndRejectsWhatNoRouteOrHandlerTakes()
        {
            var store = new DiskStore(NewDir());
            store.Save(new Node("a"));
            var port = FreePort();
            var url = "http://localhost:" + port + "/";
            var web = new WebClient();
            using (new DiskStoreServer(store, port))
            {
                Assert.Equal("DiskStoreServer Version 1.0", web.DownloadString(url + "version"));
                Assert.Equal(typeof(Node).AssemblyQualifiedName, XElement.Parse(web.DownloadString(url + "types")).Element("type").Value);
                // An unknown route answers 404, while an unknown type on a known route answers
                // 500.
                var e = Assert.Throws<WebException>(() => web.DownloadString(url + "nothing/here"));
                Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)e.Response).StatusCode);
                e = Assert.Throws<WebException>(() => web.DownloadString(url + "items/NoSuchType"));
                Assert.Equal(HttpStatusCode.InternalServerError, ((HttpWebResponse)e.Response).StatusCode);

                Assert.Equal("DiskStoreServer Version 1.0", web.DownloadString("http://127.0.0.1:" + port + "/version"));
                Assert.Throws<WebException>(() => web.DownloadString("http://" + Environment.MachineName + ":" + port + "/version"));   // local clients only
                PersistentInstance odd = new Node("odd");
                // The item carries a Version value, so the upload fails with 500 and nothing is
                // stored.
                odd["Since"] = new Version(1, 2);   // a class no store message carries
                using (var ms = new MemoryStream())
                {
                    // The coder is disposed before ToArray so that its output is complete.
                    using (var coder = new BinaryWritingCoder(ms)) coder.Code(ref odd);
                    e = Assert.Throws<WebException>(() => web.UploadData(url + "items", ms.ToArray()));
                }
                Assert.Equal(HttpStatusCode.InternalServerError, ((HttpWebResponse)e.Response).StatusCode);
                Assert.False(store.Exists(typeof(Node), odd.PrimaryKey));
            }
            // Once the server is disposed, requests no longer get an answer.
            Assert.Throws<WebException>(() => web.DownloadString(url + "version"));
        }

        [Fact]
        public void RemoteStoreDoesTheStoreJobsThroughTheServer()
        {
            var store = new DiskStore(NewDir());
            var port = FreePort();
            using (new DiskStoreServer(store, port))
            {
                var remote = new RemoteStore("http://localhost:" + port + "/");
                var a = new Node("a");
                var b = new Node("b", a);
                remote.Save(a);
                remote.Save(b);
                // Saving through the remote store sets the item's Store to the remote store.
                Assert.Same(remote, a.Store);
                Assert.Equal("a", remote.Load<Node>(a.PrimaryKey).Text);
                Assert.Equal("b", ((Node)remote.Load(b.PrimaryKey)).Text);
                Assert.True(remote.Exists<Node>(b.PrimaryKey));
                Assert.Equal(Sorted(a.PrimaryKey, b.PrimaryKey), Keys(remote));
                Assert.Contains(typeof(Node), remote.Types);
                remote.Delete<Node>(b.PrimaryKey);
                Assert.False(remote.Exists<Node>(b.PrimaryKey));
                Assert.Null(remote.Load<Node>(b.PrimaryKey));

                var relative = "jallador-export-" + Guid.NewGuid().ToString("N");
                // The relative export folder resolves against the current directory, so its full
                // path is registered for cleanup.
                m_dirs.Add(Path.GetFullPath(relative));
                remote.Export<Node>(relative, a.PrimaryKey);
                store.Delete(typeof(Node), a.PrimaryKey);
                // Importing through the remote store writes into the server's store; the
                // trailing-separator form works the same way.
                remote.Import(relative);
                Assert.Equal("a", store.Load<Node>(a.PrimaryKey).Text);
                store.Delete(typeof(Node), a.PrimaryKey);
                remote.Import(relative + Path.DirectorySeparatorChar);
                Assert.Equal("a", store.Load<Node>(a.PrimaryKey).Text);
            }
        }

        [Fact]
        public void TypedAndBulkHelpers()
        {
            var store = new DiskStore(NewDir());
            var a = new Node("a");
            var b = new Node("b");
            var c = new Node("c");
            store.Save(a, b, c);
            Assert.Equal(new[] { "a", "b", "c" }, store.List<Node>().Select(n => n.Text).OrderBy(t => t));
            var export = NewDir();
            var actions = new List<string>();
            // The pre and post callbacks run once per exported key, pre before post.
            store.Export<Node>(export, new[] { a.PrimaryKey }, pk => actions.Add("pre " + pk), pk => actions.Add("post " + pk));
            Assert.Equal(new[] { "pre " + a.PrimaryKey, "post " + a.PrimaryKey }, actions);
            Assert.True(File.Exists(Path.Combine(export, typeof(Node).GetCanonicalName(), a.PrimaryKey + ".bin")));
            // Both the params overload and the IEnumerable overload delete by key.
            store.Delete(a.PrimaryKey, b.PrimaryKey);
            store.Delete(new[] { c.PrimaryKey }.AsEnumerable());
            Assert.Equal(0, store.Count<Node>());
            Assert.False(store.Exists<Node>(a.PrimaryKey));
            for (int round = 0; round < 8; round++)   // deleting right after saving cancels the pending writes
            {
                var many = Enumerable.Range(0, 20).Select(i => new Node("n" + i)).ToArray();
                store.Save(many);
                store.Delete(many.Select(n => n.PrimaryKey));
                Assert.Equal(0, store.Count<Node>());
            }
        }

        [Fact]
        public void ListRecursiveFollowsForeignKeysAndRegisteredMappings()
        {
            var store = new DiskStore(NewDir());
            var leaf = new Node("leaf");
            var mid = new Node("mid", leaf);
            var root = new Node("root", mid, leaf);
            var blob = new Blob(Guid.NewGuid(), new byte[] { 1 }, "extra");
            store.Save(leaf, mid, root, blob);
            // The mapping adds the blob as a foreign key of root only; every other node maps to
            // Guid.Empty, and no extra item is listed for them.
            store.AddForeignKeyMapping(typeof(Node), typeof(Blob), pk => pk == root.PrimaryKey ? blob.PrimaryKey : Guid.Empty);
            var closure = store.ListRecursive<Node>(root.PrimaryKey).ToArray();
            // Each tuple holds the type in E0 and the key in E1. Leaf is reached from both root
            // and mid but is listed once.
            Assert.Equal(new[] { root.PrimaryKey, mid.PrimaryKey, leaf.PrimaryKey, blob.PrimaryKey }, closure.Select(t => t.E1));
            Assert.Equal(new[] { typeof(Node), typeof(Node), typeof(Node), typeof(Blob) }, closure.Select(t => t.E0));
        }

        [Fact]
        public void GarbageCollectionDeletesWhatNoRootReaches()
        {
            var store = new DiskStore(NewDir());
            var leaf = new Node("leaf");
            var root = new Node("root", leaf);
            var orphan = new Node("orphan", leaf);
            store.Save(leaf, root, orphan);
            // The root ref returns the root instance directly. Leaf stays because root reaches it;
            // orphan is the only item no root reaches.
            var roots = new[] { new LazyRef(root.PrimaryKey, typeof(Node), () => root) };
            Assert.Equal(orphan.PrimaryKey, Assert.Single(store.EnumerateGarbage(roots)).PrimaryKey);
            store.CollectGarbage(roots);
            Assert.Equal(Sorted(leaf.PrimaryKey, root.PrimaryKey), Keys(store));
        }

        [Fact]
        public void IntegrityCheckListsItemsThatFailToLoad()
        {
            var dir = NewDir();
            var store = new DiskStore(dir);
            store.Save(new Node("good"));
            // Listing waits for the pending save, so the type folder exists before the broken file
            // is written into it.
            Keys(store);
            var broken = Guid.NewGuid();
            // A one-byte file under a valid key cannot be loaded, so the integrity check reports
            // it with its key and type.
            File.WriteAllBytes(Path.Combine(dir, typeof(Node).GetCanonicalName(), broken + ".bin"), new byte[] { 42 });
            var failed = Assert.Single(store.CheckIntegrity());
            Assert.Equal(broken, failed.PrimaryKey);
            Assert.Equal(typeof(Node), failed.Type);
        }

        [Fact]
        public void BlobsRoundTripAndTheirSpecDescribesThem()
        {
            var dir = NewDir();
            var store = new DiskStore(dir);
            var blob = new Blob(Guid.NewGuid(), new byte[] { 1, 2 }, "png");
            // A blob's instance name is its primary key as text.
            Assert.Equal(blob.PrimaryKey.ToString(), blob.InstanceName);
            store.Save(blob);
            blob.Data = new byte[] { 3 };
            // Calling SaveAction writes the changed data; the listing that follows waits for that
            // write before a fresh store reads it back.
            blob.SaveAction(blob);
            store.ListPrimaryKeys(typeof(Blob));
            var loaded = new DiskStore(dir).Load<Blob>(blob.PrimaryKey);
            Assert.Equal(new byte[] { 3 }, loaded.Data);
            Assert.Equal("png", loaded.Descriptor);
            Assert.Empty(loaded.ForeignKeys);

            var spec = Assert.IsType<BlobSpec>(loaded.Spec());
            Assert.Equal(new[] { "Descriptor", "Data" }, spec.Fields.Select(f => f.Name));
            // Repairing a blob returns null, and its spec throws ArgumentException for an instance
            // that is not a Blob.
            Assert.Null(loaded.ValidateAndRepair(new[] { "Data" }));
            Assert.Throws<ArgumentException>(() => spec.ValidateAndRepair(new Node("x"), null));
        }
    }
}
