/*
 * Defines persistent scene-graph instances that carry a Guid primary key in their property bag,
 * plus a byte-array Blob type and the spec that describes its fields. PersistentInstance keeps the
 * key and the instance name in step, holds a store reference whose assignment fires the OnStoreSet
 * hook, and exposes a save callback that callers supply. Blob builds on it with a descriptor
 * string and raw data, both read and written through named properties whose names BlobSpec reuses,
 * so spec fields and stored values share keys. Missing XML doc warnings are silenced for the whole
 * file.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Linq;
using Jallador.SceneGraph;
using Jallador.Runtime;

namespace Jallador.Store
{
    public abstract class PersistentInstance : Instance, IPersistentInstance
    {
        private Action<PersistentInstance> m_saveAction;
        private IPersistentStore m_persistentStore;

        /// <summary>
        /// returns all foreign keys that need to exist in a database.
        /// </summary>
        public abstract IEnumerable<LazyRef> ForeignKeys { get; }

        #region Construction

        public PersistentInstance() : base()
        {
             
        }

        public PersistentInstance(string typeName)
            : base(typeName)
        {

        }
       

        public PersistentInstance(string typeName, Guid primaryKey)
            : base(typeName)
        {
            // Assigning through the property rather than the bag directly also sets InstanceName
            // to the key's text.
            PrimaryKey = primaryKey;
        }

        public PersistentInstance(Instance instance, Dictionary<string, object> overrides)
            : base(instance, overrides)
        {

        }

        public void SetPersistentStore(IPersistentStore store)
        {
            m_persistentStore = store;
            // The field is set before the hook runs, so an override of OnStoreSet can already read
            // Store.
            OnStoreSet();
        }

        #endregion
      
        #region Properties

        public Guid PrimaryKey
        {
            get
            {
                return Get<Guid>(PersistentProperty.PrimaryKey);
            }
            set
            {
                this[PersistentProperty.PrimaryKey] = value;
                // Keeps the name in step with the key on every assignment; Guid.ToString yields
                // the 36-character hyphenated form.
                InstanceName = value.ToString();
            }
        }

        public Action<PersistentInstance> SaveAction
        {
            get { return m_saveAction; }
            set { m_saveAction = value; }
        }

        public IPersistentStore Store
        {
            get { return m_persistentStore; }
        }

        public virtual void OnStoreSet()
        { }

        #endregion

        #region Public Static Members

        public static class PersistentProperty
        {
            public const string PrimaryKey = "PrimaryKey";
        }

        #endregion
    }

    [RegisterTypeInfo]
    public class Blob : PersistentInstance
    {
        public const string Identifier = "Blob";

        #region Construction

        public Blob(Guid primaryKey, byte[] data, string descriptor)
            : this()
        {
            // These run after this() has called ResetToDefaults, so the given values are assigned
            // last.
            PrimaryKey = primaryKey;
            Data = data;
            Descriptor = descriptor;
        }

        public Blob()
            : base(Identifier)
        {
            ResetToDefaults();
        }

        #endregion        

        public override IEnumerable<LazyRef> ForeignKeys
        {
            // A Blob refers to no other record, so nothing else must exist in the database before
            // it.
            get { return Enumerable.Empty<LazyRef>(); }
        }

        public string Descriptor
        {
            get { return Get<string>(Property.Descriptor); }
            set { this[Property.Descriptor] = value; }
        }

        public byte[] Data
        {
            get { return Get<byte[]>(Property.Data); }
            set { this[Property.Data] = value; }
        }

        public static class Property
        {
            public const string Descriptor = "Descriptor";
            public const string Data = "Data";
        }
    }

    #region BlobSpec

    [RegisterTypeInfo]
    public class BlobSpec : InstanceSpec
    {
        public BlobSpec()
            : base()
        {
            // Matches the identifier Blob() passes to its base, which ties this spec to Blob
            // instances.
            base.Name = Blob.Identifier;
            base.Fields = new[]
            {
                new FieldSpec(this) {
                    Name        = Blob.Property.Descriptor,
                    UILabel     = "Descriptor",
                    TypeName    = "string",
                },
                new FieldSpec(this) {
                    Name        = Blob.Property.Data,
                    UILabel     = "Data",
                    TypeName    = "byte[]",
                },
            };
        }

        public override IEnumerable<string> ValidateAndRepair(Instance instance,
                                                              IEnumerable<string> changedFields)
        {
            var b = instance as Blob;

            // A null instance also lands here, since the as cast yields null for it just as for
            // any non-Blob.
            if (b == null)
            {
                throw new ArgumentException();
            }

            return null;
        }
    }
    #endregion
}

#pragma warning restore 1591
