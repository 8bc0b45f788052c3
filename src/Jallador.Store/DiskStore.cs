/*
 * Stores persistent instances on disk as one file per item, under a base directory with one
 * subfolder per bound type; each subfolder holds a _typename.txt with the type's
 * assembly-qualified name and files named by primary key. Save updates a weak-reference cache and
 * starts a write through the item's own Save, keeping a cancel handle in m_pendingSaves until the
 * completion callback removes it. Load, Export and ListPrimaryKeys poll that table, so they read a
 * file only once no write for it is pending. Load, Exists, Delete and Export first try the exact
 * type's folder; if that type isn't bound, they scan every bound type assignable to it. Types
 * subscribed for lazy saving are only queued by Save and written when PerformLazySave runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Jallador.Runtime;
using Jallador.Algodat;
using System.IO;

namespace Jallador.Store
{
    #region DiskStore Meta Data

    /// <summary>
    /// Implements IPersistentStore on the file system. All state below is in memory for one
    /// instance, while the folders and _typename.txt files let a new instance rediscover the types
    /// bound in earlier runs.
    /// </summary>
    public class DiskStore : ObservableDeprecated<IEvent>, IPersistentStore
    {
        #region Events

        /// <summary>
        /// One descriptor per operation, published through PushNext when that operation starts. The
        /// generic argument is the payload passed to Create: Load carries the requested type and
        /// primary key, and Export also carries the target directory.
        /// </summary>
        public static class Events
        {
            public static readonly EventDescription<PersistentInstance> Save =
                new EventDescription<PersistentInstance>(
                    "Jallador.Store.DiskStore.Save"
                );

            public static readonly EventDescription<Tup<Type, Guid>> Load =
                new EventDescription<Tup<Type, Guid>>(
                    "Jallador.Store.DiskStore.Load"
                );

            public static readonly EventDescription<Tup<Type, Guid>> Exists =
                new EventDescription<Tup<Type, Guid>>(
                    "Jallador.Store.DiskStore.Exists"
                );

            public static readonly EventDescription<Tup<Type, Guid>> Delete =
                new EventDescription<Tup<Type, Guid>>(
                    "Jallador.Store.DiskStore.Delete"
                );

            public static readonly EventDescription<Type> ListPrimaryKeys =
                new EventDescription<Type>(
                    "Jallador.Store.DiskStore.ListPrimaryKeys"
                );

            public static readonly EventDescription<Tup<Type, Guid, string>> Export =
                new EventDescription<Tup<Type, Guid, string>>(
                    "Jallador.Store.DiskStore.Export"
                );

            public static readonly EventDescription<string> Import =
                new EventDescription<string>(
                    "Jallador.Store.DiskStore.Import"
                );

            public static readonly EventDescription Types_Get =
                new EventDescription(
                    "Jallador.Store.DiskStore.Types_Get"
                );
        }

        #endregion

        /// <summary>
        /// Raw byte arrays get no extension and every other type gets the default set in the
        /// constructor. In Binary mode an item of a class type therefore ends in .bin, while a
        /// byte[] item file is named by its GUID alone.
        /// </summary>
        private string Extension(Type type) { return (type != typeof(byte[])) ? m_defaultFileExt : ""; }

        /// <summary>
        /// When set, the constructor opens log.xml, and every Save that writes directly appends a
        /// timestamped XML dump of the saved item to it.
        /// </summary>
        bool m_writeTransactionLog = false;
        private StreamWriter m_transactionLogFile;

        /// <summary>
        /// Guards m_pendingSaves, and is also held while a write is started and its cancel handle
        /// registered.
        /// </summary>
        private object m_lock = new object();
        private string m_defaultFileExt;
        private string m_baseDirName;
        /// <summary>
        /// Storage mode passed to every item write; it also decides the default extension.
        /// </summary>
        private Jallador.Runtime.StorageMode m_defaultStorageMode = StorageMode.Binary;

        /// <summary>
        /// Maps each bound type to its folder under the base directory. A type counts as stored in
        /// the repository exactly when it has an entry here, and BindType is the only method that
        /// adds one.
        /// </summary>
        private Dictionary<Type, string> m_type2path = new Dictionary<Type, string>();
        /// <summary>
        /// Per-type caches of loaded or saved instances, keyed by primary key. Weak references let
        /// the garbage collector reclaim items nobody else holds; FromCacheOrNull treats a
        /// collected target as a miss, so the item is read from disk again. Locking on this
        /// dictionary also guards m_guid2notFoundOnDisk.
        /// </summary>
        private Dictionary<Type, Dictionary<Guid, WeakReference>> m_cache = new Dictionary<Type, Dictionary<Guid, WeakReference>>();
        /// <summary>
        /// Per-type callbacks run on items after Load and after an Import merge, looked up by the
        /// item's exact runtime type.
        /// </summary>
        private Dictionary<Type, Action<PersistentInstance>> m_type2onload = new Dictionary<Type, Action<PersistentInstance>>();
        /// <summary>
        /// Per-type merge functions used by Import when an incoming file collides with an existing
        /// one; they are called with the local instance first and the imported one second.
        /// </summary>
        private Dictionary<Type, Func<PersistentInstance, PersistentInstance, PersistentInstance>> m_type2merge = new Dictionary<Type, Func<PersistentInstance, PersistentInstance, PersistentInstance>>();

        // cache of items not found on disk. Is accessed by the keys, note that keys
        // are persistent through different runs iff the item is/was on disk (if we
        // have unique GUID-number. So, we can safe a lot of file system lookups in
        // subsequens runs. (each time we create a new item, no file system lookup is
        // performed at all!)

        private Dictionary<Guid, Type> m_guid2notFoundOnDisk = new Dictionary<Guid, Type>();

        /// <summary>
        /// Maps type to primary key to the cancel handle of a write that has been started but has
        /// not completed. An entry means the file on disk may not be current yet; the completion
        /// callback set in Save removes it.
        /// </summary>
        private Dictionary<Type, Dictionary<Guid, IDisposable>> m_pendingSaves = new Dictionary<Type, Dictionary<Guid, IDisposable>>();

        /// <summary>
        /// True only while PerformLazySave writes the queue. During that time Save writes directly
        /// instead of queuing again, and does not try to enter m_lazySaveLock, which
        /// PerformLazySave already holds and which, being a SpinLock, is not reentrant.
        /// </summary>
        private volatile bool m_lazySavingInProgress = false;
        /// <summary>
        /// Guards m_typesForLazySave and m_pendingLazySaves.
        /// </summary>
        private SpinLock m_lazySaveLock = new SpinLock();
        /// <summary>
        /// Used as a set: key and value are the same type.
        /// </summary>
        private Dictionary<Type, Type> m_typesForLazySave = new Dictionary<Type, Type>();
        /// <summary>
        /// Queued instances awaiting PerformLazySave, keyed by the instance itself, so saving the
        /// same object twice before a flush queues it once.
        /// </summary>
        private Dictionary<PersistentInstance, PersistentInstance> m_pendingLazySaves = new Dictionary<PersistentInstance, PersistentInstance>();


        #region Constructors

        /// <summary>
        /// Creates the base directory if needed and keeps its absolute path, so every path built
        /// from it is absolute. The extension follows m_defaultStorageMode (Binary gives .bin). An
        /// existing log.xml is deleted so each instance starts a fresh log.
        /// DiscoverAndBindAllStoredTypes then binds each type found on disk, so Types and
        /// IsTypeStoredInRepository already reflect earlier runs before the first call.
        /// </summary>
        public DiskStore(string baseDirName)
            
        {
            Requires.NotEmpty(baseDirName);

            if (!Directory.Exists(baseDirName))
            {
                Directory.CreateDirectory(baseDirName);
            }

            m_baseDirName = Path.GetFullPath(baseDirName);
            m_defaultFileExt = (m_defaultStorageMode == StorageMode.Text) ? ".xml" : ".bin";


            if (m_writeTransactionLog)
            {
                var str = Path.Combine(m_baseDirName, "log.xml");
                if (File.Exists(str)) File.Delete(str);
                m_transactionLogFile = new StreamWriter(str);
            }

            DiscoverAndBindAllStoredTypes();
        }

        #endregion

        #region IPersistentStore Members

        /// <summary>
        /// Registers the callback for exactly type T. A later call for the same T replaces it, and
        /// items whose runtime type is a subclass of T don't receive it.
        /// </summary>
        public void SetOnLoadAction<T>(Action<PersistentInstance> action) where T : PersistentInstance
        {
            lock (m_type2onload) m_type2onload[typeof(T)] = action;
        }

        /// <summary>
        /// Registers the merge function Import uses for files of exactly type T, replacing any
        /// earlier one.
        /// </summary>
        public void SetOnImportMergeAction<T>(Func<PersistentInstance, PersistentInstance, PersistentInstance> mergeFunc) where T : PersistentInstance
        {
            lock (m_type2merge) m_type2merge[typeof(T)] = mergeFunc;
        }

        /// <summary>
        /// Defers saves of instances whose runtime type equals the given type until
        /// PerformLazySave. Disposing the returned handle removes the subscription but leaves
        /// instances that are already queued in the queue.
        /// </summary>
        public IDisposable SubscripeTypeForLazySave(Type type)
        {
            var lockTaken = false;
            try
            {
                m_lazySaveLock.Enter(ref lockTaken);
                m_typesForLazySave[type] = type;
            }
            finally
            {
                if (lockTaken) m_lazySaveLock.Exit();
            }

            return new Disposable(() =>
            {
                var removeLockTaken = false;
                try
                {
                    m_lazySaveLock.Enter(ref removeLockTaken);
                    m_typesForLazySave.Remove(type);
                }
                finally
                {
                    if (removeLockTaken) m_lazySaveLock.Exit();
                }
            });
        }

        /// <summary>
        /// Writes each queued instance through Save and then empties the queue. The whole flush
        /// runs under m_lazySaveLock, so a concurrent Save of a subscribed type spins until the
        /// flush ends. If a Save throws, Clear is skipped and the queue keeps all its items; the
        /// finally block still resets the flag so later Saves queue again.
        /// </summary>
        public void PerformLazySave()
        {
            var lockTaken = false;
            try
            {
                m_lazySaveLock.Enter(ref lockTaken);

                var hasPendingSaves = m_pendingLazySaves.Count > 0;
                if (hasPendingSaves) Report.BeginTimed("performing lazy saves");

                m_lazySavingInProgress = true;
                m_pendingLazySaves.Values.Run(item => Save(item));
                m_pendingLazySaves.Clear();
                m_lazySavingInProgress = false;

                if (hasPendingSaves) Report.End();
            }
            finally
            {
                m_lazySavingInProgress = false;
                if (lockTaken) m_lazySaveLock.Exit();
            }
        }

        /// <summary>
        /// If lazy saving covers the item's runtime type, the item is only queued and cached, and
        /// the method returns. Otherwise it publishes the Save event, caches the item, cancels any
        /// older pending write of the same key, and starts writing to &lt;base&gt;/&lt;canonical
        /// type name&gt;/&lt;guid&gt;&lt;extension&gt;. It then wires the item to this store,
        /// optionally logs it and notifies OnSaved subscribers.
        /// </summary>
        public void Save(PersistentInstance item)
        {
            if (!m_lazySavingInProgress)
            {
                // lazy save check
                var lockTaken = false;
                try
                {
                    m_lazySaveLock.Enter(ref lockTaken);
                    // The match is on the exact runtime type, so subclasses of a subscribed type
                    // are written at once. BindType creates the per-type cache before it is
                    // indexed below. Removing the key from the not-found cache matters because
                    // Load checks that cache before the item cache, and would otherwise return
                    // null for a queued item.
                    if (m_typesForLazySave.ContainsKey(item.GetType()))
                    {
                        m_pendingLazySaves[item] = item;
                        BindType(item.GetType());
                        lock (m_cache)
                        {
                            m_cache[item.GetType()][item.PrimaryKey] = new WeakReference(item);
                            m_guid2notFoundOnDisk.Remove(item.PrimaryKey);
                        }
                        Report.Line("LAZY save_{0} {1} {2}", ++_debugSaveCount, item.PrimaryKey, item.GetType().Name);
                        return;
                    }
                }
                finally
                {
                    if (lockTaken) m_lazySaveLock.Exit();
                }
            }
            
            // Checked only on the direct path; a queued item is checked when PerformLazySave
            // passes it back here.
            Requires.That(item.PrimaryKey != Guid.Empty);

            PushNext(Events.Save.Create(item));

            var type = item.GetType();
            var pk = item.PrimaryKey;

            // GetFileNameForItem binds the type, which also creates its cache dictionary, so
            // m_cache[type] below exists.
            var path = GetFileNameForItem(type, pk);

            // add/update item in cache
            lock (m_cache)
            {
                m_cache[type][pk] = new WeakReference(item);
                // Saving makes the key exist, so an earlier not-found entry must go; otherwise
                // Load would keep returning null for it.
                if (m_guid2notFoundOnDisk.ContainsKey(pk)
                    ) m_guid2notFoundOnDisk.Remove(pk);
            }

            // cancel pending save of same item if any present
            var itemPendingSave = GetCancelActionForPendingSaveOrNull(type, pk);
            // Disposing the older write's handle cancels that write; its entry in m_pendingSaves
            // is then overwritten by the new handle below.
            if (itemPendingSave != null)
            {
                itemPendingSave.Dispose();
                Report.Line("Store.Save: canceled pending save");
            }
            
            lock (m_lock)
            {
                if (!m_pendingSaves.ContainsKey(type))
                    m_pendingSaves[type] = new Dictionary<Guid, IDisposable>();
            }

            lock (m_lock)
            {
                // Starts the write with a completion callback that removes the key from
                // m_pendingSaves. m_lock stays held until the returned handle is registered, so a
                // completion running on another thread blocks on m_lock and can only remove the
                // entry after it has been added.
                var cancelForPendingSave = item.Save(path + Extension(type), Priority.Normal, WaitMode.Ignore, m_defaultStorageMode, CancellationToken.None, () =>
                {
                    lock (m_lock)
                    {
                        m_pendingSaves[type].Remove(pk);
                    }
                });

                SetCancelActionForPendingSave(type, pk, cancelForPendingSave);
            }

            // SaveAction and the store are filled in only when unset, unlike Load and BindItem,
            // which always overwrite them.
            if (item.SaveAction == null)
            {
                item.SaveAction = Save;
            }

            if (item.Store == null)
            {
                item.SetPersistentStore(this);
            }

            // Runs only when the constructor opened log.xml. It writes a Transaction element with
            // the local time, then the item serialized by XmlWritingCoder straight onto the
            // writer's underlying stream. The flush before the coder is needed so the buffered
            // timestamp text reaches that stream ahead of the coder's output.
            if (m_transactionLogFile != null)
            {
                Report.Line("Store.Save: C1");
                m_transactionLogFile.WriteLine();
                m_transactionLogFile.WriteLine(new XElement("Transaction", DateTime.Now.ToString()).ToString());
                m_transactionLogFile.Flush();
                var xc = new XmlWritingCoder(m_transactionLogFile.BaseStream);
                xc.DebugMode = DebugMode.None;
                using (xc)
                {
                    xc.Code(ref item);
                }
                m_transactionLogFile.Flush();
            }

            // Subscribers of the item's exact runtime type are notified once the write has been
            // started, while it may still be listed in m_pendingSaves.
            NotifyOnSavedSubscribers(PrimaryKey.Create(type, pk));
        }

        /// <summary>
        /// Returns the instance with this key, of the given type or of a bound subtype, or null. A
        /// remembered miss for the same type returns null without touching the disk. Otherwise Load
        /// waits for any pending write of the exact type, tries the cache, then reads the file; for
        /// an unbound type it scans the assignable bound types. A miss is recorded in
        /// m_guid2notFoundOnDisk; a hit is wired to this store, passed to the on-load action and
        /// cached.
        /// </summary>
        public PersistentInstance Load(Type type, Guid primaryKey)
        {
            Requires.That(primaryKey != Guid.Empty);

            PushNext(Events.Load.Create(Tup.Create(type, primaryKey)));


            // quick check if this item has been created on this disk store
            // (returns null withour any file lookup)
            lock (m_cache) if (m_guid2notFoundOnDisk.ContainsKey(primaryKey)
                && m_guid2notFoundOnDisk[primaryKey] == type
                ) return null;
            {

                // if there is a pending save, wait for it to complete (so that we have an uptodate version on disk)

                int count = 0;
                // Polls every 10 ms until no pending save of the exact type remains, reporting on
                // every tenth round, i.e. about every 100 ms; there is no timeout.
                while (true)
                {
                    var pendingSave = GetCancelActionForPendingSaveOrNull(type, primaryKey);
                    if (null == pendingSave) break;

                    Thread.Sleep(10);

                    count++;
                    if (count % 10 == 0)
                    {
                        Report.Line("load {0} (blocking on pending save)", primaryKey);
                    }
                }




                // return item from cache if present in cache
                PersistentInstance result = FromCacheOrNull(type, primaryKey);
                // A cached instance is returned as it is, without the on-load action running
                // again.
                if (null != result)
                {
                    return result;
                }

                // not found in cache, try to load from disk

                // is type stored in repository?
                if (IsTypeStoredInRepository(type))
                {
                    // For a type bound to <base>/<canonical name> and key k, this gives
                    // <base>/<canonical name>/k.bin in Binary mode.
                    var fileName = GetFileNameForItem(type, primaryKey) + Extension(type);

                    if (System.IO.File.Exists(fileName))
                    {
                        // A file that fails to deserialize is logged and treated as missing, so
                        // its key is also recorded as not found below.
                        try
                        {
                            result = Jallador.Runtime.Load.As<PersistentInstance>(fileName);
                        }catch(Exception exc){
                            Report.Line("DiskStore (line 1): failed to load {0} [{1}]", type.Name, primaryKey);
                            Report.Line("DiskStore (line 2): file is {0}", fileName);
                            Report.Line("DiskStore (line 3): exception: {0}", exc.Message);
                            Report.Line("DiskStore (line 4): look into Jallador.log for detailed exception data");
                            Report.Line(5, "DiskStore (line 5): exception was {0}", exc.ToString());
                            result = null;
                        }

                    }
                    else
                    {
                        result = null;
                    }
                }
                else
                {
                    // The type isn't bound, e.g. an interface or base class, or typeof(object)
                    // from Load(Guid). The first type in Types that is assignable and has the item
                    // cached or on disk wins.
                    Report.Line(10, "store: Load<{0}>, can not load directly", type.Name);
                    Report.Line(10, "store: looking for derived types");

                    var derivedTypes = Types;

                    foreach (var t in derivedTypes)
                    {
                        if (type.IsAssignableFrom(t))
                        {
                            Report.Line(10, "store: compatible type: {0}", t.Name);

                            result = FromCacheOrNull(t, primaryKey);
                            if (null != result)
                            {
                                return result;
                            }

                            // not found in cache, try to load from disk
                            {
                                var fileName = GetFileNameForItem(t, primaryKey) + Extension(t);
                                if (File.Exists(fileName))
                                {
                                    // On this path the wait for a pending save of the subtype
                                    // happens only after the file has been found to exist.
                                    int count2 = 0;
                                    while (true)
                                    {
                                        var pendingSave = GetCancelActionForPendingSaveOrNull(t, primaryKey);
                                        if (null == pendingSave) break;

                                        Thread.Sleep(10);

                                        count2++;
                                        if (count2 % 10 == 0)
                                        {
                                            Report.Line("blocking on pending save (II)");
                                        }
                                    }

                                    result = Jallador.Runtime.Load.As<PersistentInstance>(fileName);
                                    // The scan stops at the first file found, even if a later type
                                    // would also match.
                                    break;
                                }
                            }
                        }
                    }
                }

                if (null == result)
                {
                    Report.Line(10, "not found in compatible types, returning null");

                    // cach this primary key to be not found on disk in the future
                    // (since we know that nobody will save this item after this point of time
                    // each GUID list of m_guid2notFoundOnDisk[primaryKey] can be removed
                    // again when the item is created/saved)
                    lock (m_cache)
                    {
                        // Recorded together with the requested type. The quick check at the top
                        // only hits for that same type, so a lookup of this key under another type
                        // still searches.
                        m_guid2notFoundOnDisk[primaryKey] = type;
                    }

                    return null;
                }

                // The loaded item is always wired to this store before the on-load action runs, so
                // the action sees a fully bound instance.
                result.SaveAction = Save;

                result.SetPersistentStore(this);

                PerformOnLoadAction(result);

                lock (m_cache)
                {
                    // Cached under the runtime type, not the requested one, so a later exact
                    // lookup of the subtype hits the cache, while a lookup by the base type still
                    // goes through the derived-type scan.
                    m_cache[result.GetType()][primaryKey] = new WeakReference(result);
                }
                return result;
            }
        }

        /// <summary>
        /// Searches every bound type, because typeof(object) is assignable from all of them; the
        /// scan is skipped only if typeof(object) itself has been bound.
        /// </summary>
        public PersistentInstance Load(Guid primaryKey)
        {
            return Load(typeof(object), primaryKey);
        }

        /// <summary>
        /// Uses the same lookup order as Load but only returns a bool. It never reads a file, waits
        /// for pending saves, or uses the not-found cache. An item queued for a lazy save counts as
        /// existing because Save cached it.
        /// </summary>
        public bool Exists(Type type, Guid primaryKey)
        {
            Requires.That(primaryKey != Guid.Empty);

            PushNext(Events.Exists.Create(Tup.Create(type, primaryKey)));

            if (null != FromCacheOrNull(type, primaryKey))
            {
                return true;
            }

            if (IsTypeStoredInRepository(type))
            {
                var fileName = GetFileNameForItem(type, primaryKey) + Extension(type);
                return File.Exists(fileName);
            }

            Report.Line(10, "store: Load<{0}>, can not load directly", type.Name);
            Report.Line(10, "store: looking for derived types");

            foreach (var t in Types)
            {
                if (type.IsAssignableFrom(t))
                {
                    Report.Line(10, "store: compatible type: {0}", t.Name);

                    if (null != FromCacheOrNull(t, primaryKey)) return true;

                    var fileName = GetFileNameForItem(t, primaryKey) + Extension(t);
                    if (File.Exists(fileName)) return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Cancels a pending write under the type or any subtype, drops queued lazy saves whose key
        /// matches and whose runtime type is assignable, removes one cache entry and deletes one
        /// file. For an unbound type, only the first subtype whose cache holds the key and the
        /// first subtype whose file exists are affected.
        /// </summary>
        public void Delete(Type type, Guid primaryKey)
        {
            Requires.That(primaryKey != Guid.Empty);

            PushNext(Events.Delete.Create(Tup.Create(type, primaryKey)));

            // cancel potential pending saves
            CancelPendingSave(type, primaryKey);
            var lazyLockTaken = false;
            // Matching keys are copied with ToArray first, because removing from a dictionary
            // while enumerating its keys throws.
            try { m_lazySaveLock.Enter(ref lazyLockTaken); foreach (var x in m_pendingLazySaves.Keys.Where(p => p.PrimaryKey == primaryKey && type.IsAssignableFrom(p.GetType())).ToArray()) m_pendingLazySaves.Remove(x); }
            finally { if (lazyLockTaken) m_lazySaveLock.Exit(); }

            // remove from cache
            var isCached = false;
            lock (m_cache)
            {
                isCached = m_cache.ContainsKey(type) && m_cache[type].ContainsKey(primaryKey);
            }

            // The exact type's cache is tried first; the subtype scan runs only when the key isn't
            // cached under the requested type itself.
            if (isCached)
            {
                lock (m_cache)
                {
                    m_cache[type].Remove(primaryKey);
                }
            }
            else
            {
                foreach (var t in Types)
                {
                    if (type.IsAssignableFrom(t))
                    {
                        var lIsCached = false;
                        lock (m_cache)
                        {
                            lIsCached = m_cache.ContainsKey(t) && m_cache[t].ContainsKey(primaryKey);
                        }

                        if (lIsCached)
                        {
                            lock (m_cache)
                            {
                                m_cache[t].Remove(primaryKey);
                            } break;
                        }
                    }
                }
            }


            // remove the artifact on disk
            if (IsTypeStoredInRepository(type))
            {
                // For a bound type, a missing file simply ends Delete.
                var fileName = GetFileNameForItem(type, primaryKey) + Extension(type);
                if (!File.Exists(fileName)) return;
                Thread.Sleep(50);
                File.Delete(fileName);
            }
            else
            {
                foreach (var t in Types)
                {
                    if (type.IsAssignableFrom(t))
                    {

                        var fileName = GetFileNameForItem(t, primaryKey) + Extension(t);
                        if (File.Exists(fileName))
                        {
                            File.Delete(fileName);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Binding first creates the type's folder if needed, so a type never seen before yields an
        /// empty list. Listing then waits, polling every 50 ms, until no save of exactly this type
        /// is pending. Only this type's folder is read: subtypes are not included, and items still
        /// queued for lazy saving have no file yet.
        /// </summary>
        public IEnumerable<Guid> ListPrimaryKeys(Type type)
        {
            PushNext(Events.ListPrimaryKeys.Create(type));

            BindType(type);

            {
                int count = 0;
                while (true)
                {
                    lock (m_lock)
                    {
                        if (!m_pendingSaves.ContainsKey(type) || m_pendingSaves[type].Count == 0) break;
                    }

                    Thread.Sleep(50);

                    count++;
                    if (count % 10 == 0)
                    {
                        Report.Line("list {0} (blocking on pending save)", type);
                    }
                }
            }

            var path = (string)null;
            lock (m_type2path)
            {
                path = m_type2path[type];
            }

            // subfolder according to type name
            path = Path.Combine(m_baseDirName, type.GetCanonicalName());

            // With the empty extension of byte[], the pattern is "*", which also matches
            // _typename.txt; hence the filter below. Parsing runs lazily when the result is
            // enumerated, and each remaining file name must be a GUID string, as
            // GetFileNameForItem writes them.
            var files = Directory.GetFiles(path, "*" + Extension(type));

            return files
                .Where(s => Path.GetFileName(s) != "_typename.txt")
                .Select(s => Path.GetFileNameWithoutExtension(s))
                .Select(s => new Guid(s));
        }

        public void Export(Type type, Guid primaryKey, string targetDirName)
        {
            Requires.That(primaryKey != Guid.Empty);

            PushNext(Events.Export.Create(Tup.Create(type, primaryKey, targetDirName)));


            Requires.NotEmpty(targetDirName);
            if (!Directory.Exists(targetDirName))
            {
                Directory.CreateDirectory(targetDirName);
                do { Thread.Sleep(100); } while (!Directory.Exists(targetDirName));
            }

            if (!IsTypeStoredInRepository(type))
            {
                var found = false;

                foreach (var t in Types)
                {
                    if (type.IsAssignableFrom(t))
                    {
                        // A cached item counts as found even if its file doesn't exist yet; the
                        // file check after the wait below then decides.
                        var item = FromCacheOrNull(t, primaryKey);
                        if (null != item)
                        {
                            type = t;
                            found = true;
                            break;
                        }

                        var pathToLoad = GetFileNameForItem(t, primaryKey) + Extension(t);
                        if (File.Exists(pathToLoad))
                        {
                            type = t;
                            found = true;
                            break;
                        }
                    }
                }

                if (!found)
                {
                    Report.Warn("skipping unknown item {0} {1}", type.Name, primaryKey);
                    return;
                }
            }

            targetDirName = Path.Combine(targetDirName, type.GetCanonicalName());
            if (!Directory.Exists(targetDirName)) Directory.CreateDirectory(targetDirName);

            var localPath = GetFileNameForItem(type, primaryKey) + Extension(type);
            while (GetCancelActionForPendingSaveOrNull(type, primaryKey) != null) Thread.Sleep(10);
            if (!File.Exists(localPath))
            {
                Report.Line("skipping unknown item {0} {1}", type.Name, primaryKey);
                return;
            }

            var targetPath = Path.Combine(targetDirName, Path.GetFileName(localPath));
            if (File.Exists(targetPath))
            {
                Report.Line("skipping exported item {0} {1}", type.Name, primaryKey);
                return;
            }

            Report.BeginTimed(4, "copying {0}", Path.GetFileName(localPath));
            File.Copy(localPath, targetPath);
            Report.End();

            // Written once per target folder; an existing type file is left as it is.
            var tnFileName = Path.Combine(Path.GetDirectoryName(targetPath), "_typename.txt");
            if (!File.Exists(tnFileName))
            {
                File.WriteAllText(tnFileName, type.AssemblyQualifiedName);
                Report.Line(4, "wrote type info file {0} for {1}", tnFileName, type.AssemblyQualifiedName);
            }
        }

        /// <summary>
        /// Copies another store's folder tree into this one, file by file, using paths relative to
        /// the source. Files missing here are copied. For an existing item file, the type comes
        /// from this store's _typename.txt in that folder; if a merge function is registered for
        /// it, both versions are loaded, merged, wired, cached and saved. Without a merge function
        /// the local file stays unchanged, and existing _typename.txt files are skipped.
        /// </summary>
        public void Import(string sourceDirName)
        {
            PushNext(Events.Import.Create(sourceDirName));

            Requires.NotEmpty(sourceDirName);
            if (!Directory.Exists(sourceDirName))
                throw new ArgumentException();
            var prefix = Path.GetFullPath(sourceDirName);
            // Makes each path relative: <source>/Foo/k.bin becomes Foo/k.bin, which is then
            // combined with both the source and the base directory.
            var files = Directory.GetFiles(prefix, "*.*", SearchOption.AllDirectories)
                .Select(s => s.Substring(prefix.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar))
                .ToArray();

            Report.BeginTimed("Importing");

            foreach (var file in files)
            {
                var a = Path.Combine(prefix, file);
                var b = Path.Combine(m_baseDirName, file);

                if (File.Exists(b))
                {
                    if (Path.GetFileName(a) != "_typename.txt")
                    {
                        var typeInfoFileName = Path.Combine(Path.GetDirectoryName(b), "_typename.txt");
                        // Reads this store's type file for the folder, not the imported one.
                        var typeName = File.ReadAllText(typeInfoFileName);


                        var t = Type.GetType(typeName);
                        if (t == null)
                        {
                            // If the stored name doesn't resolve and starts with a fixed
                            // assembly-name prefix, that prefix is rewritten to another assembly
                            // name and resolution is tried again; a type that still doesn't
                            // resolve gets no merge.
                            if (typeName.StartsWith("PelviBex.DataManagement"))
                            {
                                typeName = typeName.Replace("PelviBex.DataManagement,", "Jallador.Reconstruction.Framework.Persistent,");
                                t = Type.GetType(typeName);
                            }
                        }

                        Func<PersistentInstance, PersistentInstance, PersistentInstance> mergeFunc = null;
                        if (t != null)
                        {
                            lock (m_type2merge) m_type2merge.TryGetValue(t, out mergeFunc);
                        }
                        if (mergeFunc != null)
                        {
                            var i = Jallador.Runtime.Load.As<PersistentInstance>(a);
                            var ii = Jallador.Runtime.Load.As<PersistentInstance>(b);

                            // mergeFunc receives the local instance first and the imported one
                            // second. Its result goes through Save, which queues it instead if its
                            // type is subscribed for lazy saving.
                            var merged = mergeFunc(ii, i);
                            merged.SaveAction = Save;
                            merged.SetPersistentStore(this);
                            PerformOnLoadAction(merged);
                            lock (m_cache)
                            {
                                m_cache[merged.GetType()][merged.PrimaryKey] = new WeakReference(merged);
                            }
                            Save(merged);
                        }
                    }
                    else
                    {
                        Report.Line("{0} [skipped]", Path.GetFileName(file));
                    }
                }
                else
                {
                    var localdir = Path.Combine(m_baseDirName, Path.GetDirectoryName(file));
                    if (!Directory.Exists(localdir)) Directory.CreateDirectory(localdir);
                    File.Copy(a, b);
                    Report.Line(4, "{0} [imported]", Path.GetFileName(file));
                }
            }

            Report.End();

            // Copied files may hold keys recorded as missing, so the whole not-found cache is
            // dropped; rediscovery then binds any type folders the import added.
            lock (m_cache) m_guid2notFoundOnDisk.Clear();
            // explicitly trigger binding
            DiscoverAndBindAllStoredTypes();
        }

        #endregion

        #region Properties

        /// <summary>
        /// A snapshot of the bound types taken under the lock, so callers can enumerate it while
        /// other threads bind new types.
        /// </summary>
        public IEnumerable<Type> Types
        {
            get
            {
                PushNext(Events.Types_Get.Create());

                lock (m_type2path)
                {
                    return m_type2path.Keys.ToArray();
                }
            }
        }

        #endregion

        /// <summary>
        /// Source of subscription ids; it only grows, so a disposed id is never reused.
        /// </summary>
        private int m_onSavedCallbacksCount = 0;
        /// <summary>
        /// Callbacks per exact type, keyed by subscription id so that each handle removes only its
        /// own entry.
        /// </summary>
        private Dictionary<Type, Dictionary<int, Action<PrimaryKey>>> m_onSavedCallbacks = new Dictionary<Type, Dictionary<int, Action<PrimaryKey>>>();
        
        /// <summary>
        /// Copies the callbacks under the lock and calls them outside it, so a callback may
        /// subscribe or unsubscribe without changing the collection being enumerated. Only
        /// subscribers of the key's exact type are called.
        /// </summary>
        private void NotifyOnSavedSubscribers(PrimaryKey key)
        {
            Action<PrimaryKey>[] callbacks;
            lock (m_onSavedCallbacks) { if (!m_onSavedCallbacks.ContainsKey(key.Type)) return; callbacks = m_onSavedCallbacks[key.Type].Values.ToArray(); }
            foreach (var d in callbacks)
            {
                d(key);
            }
        }

        /// <summary>
        /// Registers a callback for saves of items whose runtime type is exactly T; disposing the
        /// returned handle removes it.
        /// </summary>
        public IDisposable SubscribeOnSaved<T>(Action<PrimaryKey> callback)
        {
            lock (m_onSavedCallbacks)
            {
                if (!m_onSavedCallbacks.ContainsKey(typeof(T))) m_onSavedCallbacks[typeof(T)] = new Dictionary<int, Action<PrimaryKey>>();
                var index = m_onSavedCallbacksCount++;
                m_onSavedCallbacks[typeof(T)][index] = callback;
                return new Disposable(() =>
                {
                    lock (m_onSavedCallbacks) m_onSavedCallbacks[typeof(T)].Remove(index);
                });
            }
        }

        #region Privates

        /// <summary>
        /// Binds each type that has a folder with a _typename.txt directly under the base
        /// directory. Type names that resolve neither as written nor after the prefix rewrite are
        /// skipped, so their folders stay unbound until that type is bound by use.
        /// </summary>
        private void DiscoverAndBindAllStoredTypes()
        {
            var typeNames = System.IO.Directory.GetDirectories(m_baseDirName)
                .Select(dn => new { dn, typeFileName = System.IO.Path.Combine(dn, "_typename.txt") })
                .Where(s => System.IO.File.Exists(s.typeFileName))
                .Select(s => System.IO.File.ReadAllText(s.typeFileName))
                .ToArray();

            var types = new List<Type>();

            foreach (var typeName in typeNames)
            {
                var qtn = typeName;
                var t = Type.GetType(qtn);

                if (t == null)
                {
                    if (qtn.StartsWith("PelviBex.DataManagement"))
                    {
                        qtn = qtn.Replace("PelviBex.DataManagement,", "Jallador.Reconstruction.Framework.Persistent,");
                        t = Type.GetType(qtn);
                    }
                }
                   

                if (t != null) types.Add(t);
            }

            foreach (var t in types)
            {
                Report.Line(4, "store: discovered type {0}", t.Name);
                BindType(t);
            }
        }

        /// <summary>
        /// Binds the type, then writes _typename.txt in its folder if that file is absent.
        /// </summary>
        private void EnsureTypeInfoFile(Type type)
        {
            Requires.NotNull(type);

            BindType(type);

            var typeDirName = (string)null;
            lock (m_type2path)
            {
                typeDirName = m_type2path[type];
            }

            var typeInfoFileName = Path.Combine(typeDirName, "_typename.txt");
            if (!File.Exists(typeInfoFileName))
            {
                File.WriteAllText(typeInfoFileName, type.AssemblyQualifiedName);
                Report.Line("wrote type info file {0} for {1}", typeInfoFileName, type.AssemblyQualifiedName);
            }
        }

        /// <summary>
        /// Builds the item path without extension: the bound folder plus the GUID's default string
        /// form, 32 hex digits with hyphens. Binding first means the folder exists on return.
        /// </summary>
        private string GetFileNameForItem(Type type, Guid primaryKey)
        {
            Requires.That(primaryKey != Guid.Empty);
            Requires.NotNull(type);

            BindType(type);

            string typeDirName = null;
            lock (m_type2path)
            {
                typeDirName = m_type2path[type];
            }

            return Path.Combine(typeDirName, primaryKey.ToString());
        }

        /// <summary>
        /// Binds a type on first use: creates &lt;base&gt;/&lt;canonical name&gt;, writes
        /// _typename.txt there if absent, records the folder and creates an empty cache dictionary.
        /// The containment check and the final write take m_type2path's lock separately, and the
        /// folder and type file are only created when absent.
        /// </summary>
        private void BindType(Type type)
        {
            lock (m_type2path) if (m_type2path.ContainsKey(type)) return;

            var path = Path.Combine(m_baseDirName, type.GetCanonicalName());
            if (!Directory.Exists(path)) Directory.CreateDirectory(path);

            var infoPath = Path.Combine(path, "_typename.txt");
            if (!File.Exists(infoPath))
            {
                Report.Line(4, "store: adding type info for {0}", type.AssemblyQualifiedName);
                File.WriteAllText(infoPath, type.AssemblyQualifiedName);
            }

            lock (m_type2path) m_type2path[type] = path;
            lock (m_cache) if (!m_cache.ContainsKey(type)) m_cache[type] = new Dictionary<Guid, WeakReference>();
        }

        /// <summary>
        /// Binds the item's type, wires the item to this store and caches it by primary key under
        /// its runtime type.
        /// </summary>
        private void BindItem(PersistentInstance item)
        {
            var type = item.GetType();
            BindType(type);

            item.SaveAction = Save;
            item.SetPersistentStore(this);

            lock (m_cache) m_cache[type][item.PrimaryKey] = new WeakReference(item);
        }

        /// <summary>
        /// Looks up the action for the exact runtime type and runs it after releasing the lock, so
        /// the lock isn't held while the callback runs.
        /// </summary>
        private void PerformOnLoadAction(PersistentInstance obj)
        {
            var type = obj.GetType();

            Action<PersistentInstance> action = null;
            lock (m_type2onload){
                if (!m_type2onload.ContainsKey(type)) return;
                action = m_type2onload[type];
            }
            action(obj);
        }

        /// <summary>
        /// Exact-type lookup; a pending save registered under a subtype isn't seen here.
        /// </summary>
        private IDisposable GetCancelActionForPendingSaveOrNull(Type type, Guid pk)
        {
            lock (m_lock)
            {
                if (!m_pendingSaves.ContainsKey(type)) return null;
                var result = (IDisposable)null;
                m_pendingSaves[type].TryGetValue(pk, out result);
                return result;
            }
        }

        /// <summary>
        /// Finds the first pending-save table whose type is the given type or a subtype and that
        /// holds the key, removes the entry under m_lock, and disposes the handle only after
        /// releasing the lock.
        /// </summary>
        private void CancelPendingSave(Type type, Guid pk)
        {
            var cancelAction = (IDisposable)null;
            lock (m_lock)
            {
                var t = m_pendingSaves.Keys.FirstOrDefault(k => type.IsAssignableFrom(k) && m_pendingSaves[k].ContainsKey(pk));
                if (t == null) return;
                m_pendingSaves[t].TryGetValue(pk, out cancelAction);
                if (cancelAction == null) return;
                m_pendingSaves[t].Remove(pk);
            }
            cancelAction.Dispose();
        }

        /// <summary>
        /// Stores or replaces the handle. Replacing doesn't dispose the old handle; Save does that
        /// beforehand.
        /// </summary>
        private void SetCancelActionForPendingSave(Type type, Guid pk, IDisposable cancelAction)
        {
            lock (m_lock)
            {
                if (!m_pendingSaves.ContainsKey(type))
                {
                    m_pendingSaves[type] = new Dictionary<Guid, IDisposable>();
                }
                m_pendingSaves[type][pk] = cancelAction;
            }
        }

        /// <summary>
        /// A type is bound once it is listed in m_type2path, which happens through BindType,
        /// including discovery at construction.
        /// </summary>
        private bool IsTypeStoredInRepository(Type type)
        {
            lock (m_type2path)
            {
                return m_type2path.ContainsKey(type);
            }
        }

        /// <summary>
        /// Used only in the lazy-save report line; it is static, so it is shared by all stores.
        /// </summary>
        private static long _debugSaveCount = 0;

        /// <summary>
        /// Returns null when the type has no cache, the key is absent or the target has been
        /// collected; collected entries stay in the dictionary.
        /// </summary>
        private PersistentInstance FromCacheOrNull(Type type, Guid primaryKey)
        {
            Requires.That(primaryKey != Guid.Empty);
            lock (m_cache)
            {
                if (m_cache.ContainsKey(type))
                {
                    WeakReference wr;
                    if (m_cache[type].TryGetValue(primaryKey, out wr))
                    {
                        if (wr.Target != null)
                        {
                            return (PersistentInstance)wr.Target;
                        }
                        else
                        {
                            // garbage collected
                        }
                    }
                    else
                    {
                        // not cached
                    }
                }
                else
                {
                    // cache not there
                }

                return null;
            }
        }
        #endregion

    }


    #endregion
}
