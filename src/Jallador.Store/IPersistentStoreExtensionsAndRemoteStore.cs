/*
 * Adds generic, batch and graph-walking helpers to any IPersistentStore, and implements a store
 * that reaches its items over HTTP. The extension methods reduce to a few core store calls (Load,
 * Save, Delete, Export, ListPrimaryKeys, Exists). Foreign-key generators registered per store and
 * per type live in one static, lock-guarded table. ListRecursive reads that table, together with
 * each loaded instance's own ForeignKeys, to walk an object graph breadth-first. RemoteStore
 * serialises items with the binary coders and maps each store operation to a URL under its base
 * address.
 */
using Jallador.Runtime;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Jallador.Store
{
    public static class IPersistentStoreExtensions
    {
        /// <summary>
        /// The cast throws InvalidCastException when the stored object is not a T, so a wrong T
        /// fails here rather than later.
        /// </summary>
        public static T Load<T>(this IPersistentStore self, Guid primaryKey)
        {
            return (T)((object)self.Load(typeof(T), primaryKey));
        }

        public static void Delete<T>(this IPersistentStore self, Guid primaryKey)
            where T : PersistentInstance
        {
            self.Delete(typeof(T), primaryKey);
        }

        public static IEnumerable<T> List<T>(this IPersistentStore self)
            where T : PersistentInstance
        {
            // The result comes from the lazy List(Type) overload below, so each item is loaded
            // only as the sequence is enumerated.
            return self.List(typeof(T)).ToIEnumerableOfT<T>();
        }

        public static void Export<T>(this IPersistentStore self, string targetDirName, Guid primaryKey)
            where T : PersistentInstance
        {
            self.Export(typeof(T), primaryKey, targetDirName);
        }

        public static void Export<T>(this IPersistentStore self, string targetDirName, params Guid[] primaryKeys)
            where T : PersistentInstance
        {
            self.Export<T>(targetDirName, primaryKeys.AsEnumerable());
        }

        public static void Export<T>(this IPersistentStore self, string targetDirName, IEnumerable<Guid> primaryKeys)
            where T : PersistentInstance
        {
            // Keys are exported one at a time in sequence order, and an exception from one export
            // stops the rest.
            foreach (var pk in primaryKeys)
            {
                self.Export(typeof(T), pk, targetDirName);
            }
        }

        public static void Export(
            this IPersistentStore self,
            Type type,
            string targetDirName,
            IEnumerable<Guid> primaryKeys,
            Action<Guid> preAction,
            Action<Guid> postAction
            )
        {
            // For each key the order is preAction, export, then postAction. A null action is
            // skipped. If an export throws, that key's postAction does not run and later keys are
            // not exported.
            foreach (Guid pk in primaryKeys)
            {
                if (preAction != null) preAction(pk);

                self.Export(type, pk, targetDirName);

                if (postAction != null) postAction(pk);
            }
        }
        public static void Export<T>(
            this IPersistentStore self,
            string targetDirName,
            IEnumerable<Guid> primaryKeys,
            Action<Guid> preAction,
            Action<Guid> postAction
            )
        {
            self.Export(typeof(T), targetDirName, primaryKeys, preAction, postAction);
        }


        public static void Export<T>(this IPersistentStore self, string targetDirName)
            where T : PersistentInstance
        {
            // The key list is fully read into an array before any export begins, so the listing
            // call finishes before the first item is loaded.
            var primaryKeys = self.ListPrimaryKeys(typeof(T)).ToArray();
            foreach (var pk in primaryKeys)
            {
                self.Export(typeof(T), pk, targetDirName);
            }
        }

        /// <summary>
        /// Save multiple objects.
        /// </summary>
        public static void Save(this IPersistentStore self, params PersistentInstance[] items)
        {
            foreach (var i in items)
                self.Save(i);
        }

        /// <summary>
        /// Save multiple objects.
        /// </summary>
        public static void Save(this IPersistentStore self, IEnumerable<PersistentInstance> items)
        {
            foreach (var i in items)
                self.Save(i);
        }

        /// <summary>
        /// Delete multiple objects.
        /// </summary>
        public static void Delete(this IPersistentStore self, params Guid[] primaryKeys)
        {
            // The store receives typeof(object) as the type, so the store's own Delete decides
            // which item the bare key refers to.
            foreach (var pk in primaryKeys)
                self.Delete(typeof(object), pk);
        }

        /// <summary>
        /// Delete multiple objects.
        /// </summary>
        public static void Delete(this IPersistentStore self, IEnumerable<Guid> primaryKeys)
        {
            foreach (var pk in primaryKeys)
                self.Delete(typeof(object), pk);
        }

        public static IEnumerable<PersistentInstance> List(
            this IPersistentStore self, Type type
            )
        {
            // Select is deferred: nothing is loaded until enumeration, and every enumeration loads
            // each item again.
            return self.ListPrimaryKeys(type).Select(pk => 
                {
                    return self.Load(type, pk);
                });
        }

        public static void Export(
            this IPersistentStore self,
            Type type,
            string targetDirName
            )
        {
            // Keys are taken from the loaded instances' PrimaryKey values, so every item is loaded
            // once here and then loaded again by each Export call.
            var primaryKeys = self.List(type).Select(x => x.PrimaryKey).ToArray();
            foreach (var pk in primaryKeys)
            {
                self.Export(type, pk, targetDirName);
            }
        }

        /// <summary>
        /// Returns number of stored objects for supplied type.
        /// </summary>
        public static int Count(this IPersistentStore self, Type type)
        {
            // Count() enumerates the whole key sequence, so for RemoteStore each call downloads
            // the full key list.
            return self.ListPrimaryKeys(type).Count();
        }

        /// <summary>
        /// Count
        /// </summary>
        public static int Count<T>(this IPersistentStore self)
        {
            return self.Count(typeof(T));
        }

        /// <summary>
        /// Object with specified primary key exists in store?
        /// </summary>
        public static bool Exists<T>(this IPersistentStore self, Guid primaryKey)
        {
            return self.Exists(typeof(T), primaryKey);
        }

        /// <summary>
        /// list recursively from primary-key containing assemblies and types.
        /// </summary>
        public static IEnumerable<Tup<Type, Guid>> ListRecursive<T>(this IPersistentStore self, Guid pk)
        {
            return self.ListRecursive(typeof(T), pk);
        }

        /// <summary>
        /// Maps a store instance to a for-type, and that for-type to a list of (foreign type,
        /// generator) pairs. The table is static, so registrations stay for the life of the process
        /// and keep a reference to every store that registered one. All reads and writes lock on
        /// the table itself.
        /// </summary>
        private static Dictionary<IPersistentStore, Dictionary<Type, List<Tup<Type, Func<Guid, IEnumerable<Guid>>>>>> s_foreignKeyGenerators = new Dictionary<IPersistentStore, Dictionary<Type, List<Tup<Type, Func<Guid, IEnumerable<Guid>>>>>>();

        /// <summary>
        /// This is an iterator, so the lock and the table lookup run only when enumeration starts,
        /// not when the method is called.
        /// </summary>
        private static IEnumerable<LazyRef> GenerateForeignKeysFor(this IPersistentStore store, Type type, Guid primaryKey)
        {
            Requires.NotNull(s_foreignKeyGenerators);

            Tup<Type, Func<Guid, IEnumerable<Guid>>>[] generators = null;
            lock (s_foreignKeyGenerators)
            {
                if (!s_foreignKeyGenerators.ContainsKey(store) || !s_foreignKeyGenerators[store].ContainsKey(type)) yield break;
                // The generator list is copied to an array inside the lock. The generators then
                // run outside it, and concurrent registrations cannot change the list during
                // iteration.
                generators = s_foreignKeyGenerators[store][type].ToArray();
            }

            foreach (var g in generators)
                foreach (var foreignKey in g.E1(primaryKey))
                {
                    var foreignType = g.E0;
                    // Each foreign key becomes a LazyRef whose loader captures this store and the
                    // foreign type, so the target object is loaded only when the reference is
                    // resolved.
                    yield return new LazyRef(
                        foreignKey,
                        foreignType,
                        new Func<IPrimaryKey>(() => store.Load(foreignType, foreignKey))
                        );
                }
        }

        public static void AddForeignKeyMapping(this IPersistentStore self, Type forType, Type foreignType, Func<Guid, Guid> foreignKeyGenerator)
        {
            // The single-key generator is wrapped so that it yields a one-element sequence and can
            // share the multi-key table.
            self.AddForeignKeyMapping(forType, foreignType, pk => foreignKeyGenerator(pk).IntoIEnumerable());
        }

        public static void AddForeignKeyMapping(this IPersistentStore self, Type forType, Type foreignType, Func<Guid, IEnumerable<Guid>> foreignKeyGenerator)
        {
            lock (s_foreignKeyGenerators)
            {
                // Inner dictionaries and lists are created on first use. A repeated registration
                // is appended, not replaced, so the same mapping added twice produces each foreign
                // key twice.
                if (!s_foreignKeyGenerators.ContainsKey(self)) s_foreignKeyGenerators[self] = new Dictionary<Type, List<Tup<Type, Func<Guid, IEnumerable<Guid>>>>>();
                if (!s_foreignKeyGenerators[self].ContainsKey(forType)) s_foreignKeyGenerators[self][forType] = new List<Tup<Type, Func<Guid, IEnumerable<Guid>>>>();
                s_foreignKeyGenerators[self][forType].Add(new Tup<Type, Func<Guid, IEnumerable<Guid>>>(foreignType, foreignKeyGenerator));
            }
        }

        /// <summary>
        /// List recursively from primary-key containing assemblies and types.
        /// </summary>
        public static IEnumerable<Tup<Type, Guid>> ListRecursive(this IPersistentStore self, Type type, Guid pk)
        {
            // Because this is an iterator, the warning is reported only when the result is
            // enumerated, and then the sequence is empty.
            if (pk == Guid.Empty) { Report.Warn("ListRecursive({0}, {1}", type, pk); yield break; }

            // The seen set is keyed by type first and then by key. An item counts as visited only
            // for the exact type it was queued under.
            var seen = new Dictionary<Type, Dictionary<Guid, Type>>();
            var queue = new Queue<Tup<Type, Guid>>();
            queue.Enqueue(new Tup<Type, Guid>(type, pk));

            while (queue.Count > 0)
            {
                var item = queue.Dequeue();
                if (!seen.ContainsKey(item.E0)) seen[item.E0] = new Dictionary<Guid, Type>();
                if (!seen[item.E0].ContainsKey(item.E1))
                {
                    // The item is marked before it is loaded, so cycles in the foreign-key graph
                    // end the walk instead of repeating it.
                    seen[item.E0][item.E1] = item.E0;

                    // leaf striping
                    if (item.E0 == typeof(Blob))
                    {
                        // Blob entries are yielded as leaves without being loaded, and their
                        // foreign keys are never followed.
                        if (item.E1 != Guid.Empty)
                            yield return item;

                        continue;
                    }

                    if (item.E1 == Guid.Empty) continue;
                    var instance = self.Load(item.E0, item.E1);
                    if (instance == null) continue;

                    // The loaded instance's concrete type can differ from the queued type. For
                    // example, queuing (Base, k) may load a Derived object. Both (Base, k) and
                    // (Derived, k) are then marked seen, and (Derived, k) is yielded, so a later
                    // reference to (Derived, k) is skipped.
                    var actual = new Tup<Type, Guid>(instance.GetType(), instance.PrimaryKey);
                    if (!seen.ContainsKey(actual.E0)) seen[actual.E0] = new Dictionary<Guid, Type>();
                    seen[actual.E0][actual.E1] = actual.E0;

                    if (actual.E1 != Guid.Empty)
                        yield return actual;

                    // Both key sources are materialised with ToArrayDebug before they are
                    // combined. The instance's own ForeignKeys come first, then the keys from
                    // generators registered for the concrete type.
                    var fromForeignKeys = instance.ForeignKeys.ToArrayDebug();
                    var fromRegisters = self.GenerateForeignKeysFor(actual.E0, actual.E1).ToArrayDebug();

                    var foreignKeys = fromForeignKeys.Concat(fromRegisters);

                    foreach (var pkTypePair in foreignKeys)
                        queue.Enqueue(new Tup<Type, Guid>(pkTypePair.Type, pkTypePair.PrimaryKey));
                }

            }
        }
    }

    public class RemoteStore : IPersistentStore
    {
        /// <summary>
        /// Holds the server root without a trailing slash. Every request URL is built by appending
        /// a path that starts with "/".
        /// </summary>
        private string BaseUrl
        {
            get;
            set;
        }

        public RemoteStore(string url)
        {
            if (url.EndsWith("/"))
                BaseUrl = url.Substring(0, url.Length - 1);
            else BaseUrl = url;
        }

        private string GetUrl(string path)
        {
            return BaseUrl + path;
        }

        public void Save(PersistentInstance item)
        {
            using (var ms = new MemoryStream())
            {
                // The coder is disposed before the buffer is read, so any data it buffered is
                // written to the stream before ToArray copies it.
                using (var enc = new BinaryWritingCoder(ms))
                {
                    enc.Code(ref item);
                }
                var data = ms.ToArray();
                // The item is posted to /items as binary. The server must answer with the item's
                // key as text. A response that does not parse as a Guid, or that names another
                // key, makes Save throw before the store link below is set.
                using (var s = Http.Post(BaseUrl + "/items", "application/fieldcodeable", data))
                {
                    var pk = s.GetResponseAsString();
                    if (new Guid(pk) != item.PrimaryKey)
                        throw new Exception();
                }
            }

            ////set pointer to persistent store
            if (item != null)
            {
                // An existing SaveAction or Store on the item is kept. Save sets them only when
                // they are still null.
                if (item.SaveAction == null)
                {
                    item.SaveAction = Save;
                }

                if (item.Store == null)
                {
                    item.SetPersistentStore(this);
                }
            }
        }

        public PersistentInstance Load(Type type, Guid primaryKey)
        {
            // The type's assembly-qualified name and the key are URL-encoded as two path segments,
            // so the server must resolve the type from that name.
            var url = string.Format("{0}/items/{1}/{2}", BaseUrl, System.Web.HttpUtility.UrlEncode(type.AssemblyQualifiedName), System.Web.HttpUtility.UrlEncode(primaryKey.ToString()));
            var client = new System.Net.WebClient();

            var bytes = client.DownloadData(url);

            using (var s = new MemoryStream(bytes))
            {
                object obj = new object();
                using (var dec = new BinaryReadingCoder(s))
                {
                    dec.Code(ref obj);
                }
                var item = (PersistentInstance)obj;

                //set pointer to persistent store
                if (item != null)
                {
                    // Unlike Save, Load always overwrites SaveAction and the store link, so a
                    // loaded item always saves back through this RemoteStore.
                    item.SaveAction = Save;

                    item.SetPersistentStore(this);
                }

                return item;
            }
        }

        public PersistentInstance Load(Guid primaryKey)
        {
            // Fetches by key alone from the "all" path segment, leaving the server to find the
            // item's type.
            var url = string.Format("{0}/items/all/{1}", BaseUrl, System.Web.HttpUtility.UrlEncode(primaryKey.ToString()));
            var client = new System.Net.WebClient();

            var bytes = client.DownloadData(url);

            using (var s = new MemoryStream(bytes))
            {
                object obj = new object();
                using (var dec = new BinaryReadingCoder(s))
                {
                    dec.Code(ref obj);
                }
                var item = (PersistentInstance)obj;

                //set pointer to persistent store
                if (item != null)
                {
                    item.SaveAction = Save;
                    item.SetPersistentStore(this);
                }

                return item;
            }
        }

        public bool Exists(Type type, Guid primaryKey)
        {
            var url = string.Format("{0}/items/{1}/{2}/exists", BaseUrl, System.Web.HttpUtility.UrlEncode(type.AssemblyQualifiedName), System.Web.HttpUtility.UrlEncode(primaryKey.ToString()));
            var client = new System.Net.WebClient();

            var s = client.DownloadString(url);
            // Only the exact response "true" counts as present. Any other text, including "True"
            // or text with whitespace around it, returns false.
            return s == "true";
        }

        public void Delete(Type type, Guid primaryKey)
        {
            var url = string.Format("{0}/items/{1}/{2}", BaseUrl, System.Web.HttpUtility.UrlEncode(type.AssemblyQualifiedName), System.Web.HttpUtility.UrlEncode(primaryKey.ToString()));
            var s = Http.Delete(url);
            var result = s.GetResponseAsString();
            // The server must echo the key in Guid.ToString() format (lowercase, with hyphens).
            // Any other text throws with both values in the message.
            if (primaryKey.ToString() != result)
                throw new Exception(string.Format("Delete failed: [{0}] != [{1}]", primaryKey, result));
        }

        public IEnumerable<Guid> ListPrimaryKeys(Type type)
        {
            var url = BaseUrl + "/items/" + System.Web.HttpUtility.UrlEncode(type.AssemblyQualifiedName);
            var client = new System.Net.WebClient();

            var s = client.DownloadString(url);
            // The response must be XML. Every descendant element named "pk" is read, at any depth.
            var xml = System.Xml.Linq.XElement.Parse(s);
            var pks = xml.Descendants("pk").Select(x => x.Value);
            // The download happens at call time, but the Guid parsing is deferred, so a malformed
            // key throws only when the result is enumerated.
            return
                from pk in pks
                select new Guid(pk);
        }


        public void Export(Type type, Guid primaryKey, string targetDirName)
        {
            Requires.NotEmpty(targetDirName);

            if (!Directory.Exists(targetDirName))
            {
                Directory.CreateDirectory(targetDirName);

                // After creating the directory, the method polls every 100 ms until the directory
                // is visible, and it waits with no time limit.
                do
                {
                    System.Threading.Thread.Sleep(100);
                }
                while (!Directory.Exists(targetDirName));
            }

            var item = this.Load(type, primaryKey);
            // A key the server does not return as an item is only warned about, and nothing is
            // written for it.
            if (item == null)
            {
                Report.Warn("RemoteStore: trying to export non-existing item {0} with key {1} to {2}", type.Name, primaryKey, targetDirName);
                return;
            }

            // The file lands in a subfolder named after the type. For example, exporting key k of
            // type X into "out" writes "out/<canonical name of X>/k.bin".
            targetDirName = Path.Combine(targetDirName, type.GetCanonicalName());
            if (!Directory.Exists(targetDirName)) Directory.CreateDirectory(targetDirName);
            var targetFileName = primaryKey.ToString() + ".bin";
            var targetFullFileName = Path.Combine(targetDirName, targetFileName);

            Report.BeginTimed(4, "copying {0}", targetFileName);
            Storage.Save(item, targetFullFileName, mode: StorageMode.Db | StorageMode.File | StorageMode.Cache);
            Report.End();

            var metaFileName = Path.Combine(Path.GetDirectoryName(targetFullFileName), "_typename.txt");
            // The type-name file is written once per type folder and later calls leave it alone.
            // It records the assembly-qualified name that was passed in, not the loaded item's
            // concrete type.
            if (!File.Exists(metaFileName))
            {
                File.WriteAllText(metaFileName, type.AssemblyQualifiedName);
                Report.Line(4, "wrote type info file {0} for {1}", metaFileName, type.AssemblyQualifiedName);
            }
        }

        
        /// <summary>
        /// Imports all object from a target file system store to the store.
        /// </summary>
        public void Import(string sourceDirName)
        {
            Requires.NotEmpty(sourceDirName);

            if (!Directory.Exists(sourceDirName))
                throw new ArgumentException();

            var prefix = Path.GetFullPath(sourceDirName);

            // File paths are turned into paths relative to the source folder, with leading
            // separators removed, so that Path.Combine below rebuilds the absolute path.
            var files = Directory
                .GetFiles(prefix, "*.*", SearchOption.AllDirectories)
                .Select(s => s.Substring(prefix.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar))
                .ToArray();

            Report.BeginTimed(4, "Importing");

            {
                foreach (var file in files)
                {
                    // Type-name files are metadata written by Export, not items, so they are
                    // skipped. Every other file is expected to decode as a PersistentInstance.
                    if (Path.GetFileName(file) == "_typename.txt")
                        continue;

                    var full = Path.Combine(prefix, file);

                    Report.BeginTimed(4, "importing {0}", file);

                    Report.Line(5, "loading");

                    // the topmost super type is PersistentInstance.
                    PersistentInstance instance 
                        = Jallador.Runtime.Load.As<PersistentInstance>(full);

                    Report.Line(5, "saving");

                    // Each file is loaded and then posted at once, in directory order. A failure
                    // stops the import and leaves the earlier items saved.
                    Save(instance);

                    Report.End(4);
                }
            }

            Report.End();
        }

        public IEnumerable<Type> Types
        {
            get 
            {
                var s = new System.Net.WebClient().DownloadString(BaseUrl + "/types");
                var xml = System.Xml.Linq.XElement.Parse(s);
                var types = xml.Descendants("type").Select(x => x.Value);
                // Type.GetType returns null for a name that cannot be resolved in the current
                // process, so the sequence can contain nulls.
                return from t in types select Type.GetType(t);
            }
        }

        /// <summary>
        /// Subscriptions and lazy saving are not supported by this store, and each of these members
        /// throws NotSupportedException.
        /// </summary>
        public IDisposable SubscribeOnSaved<T>(Action<PrimaryKey> callback)
        {
            throw new NotSupportedException();
        }

        public IDisposable SubscripeTypeForLazySave(Type type)
        {
            throw new NotSupportedException();
        }

        public void PerformLazySave()
        {
            throw new NotSupportedException();
        }
    }
}
