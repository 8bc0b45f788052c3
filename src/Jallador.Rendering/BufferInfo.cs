/*
 * Describes a typed array as a buffer resource whose byte size comes from a fixed per-element-type
 * size table. Identity, equality and hashing rest only on a GUID, so two instances with the same
 * GUID count as equal whatever data they hold. Buffers made by CreateEmpty are sized placeholders
 * with no data and no buffer type. A stored resource location is updated through
 * SignalCacheLocationChanged, which also invokes the callback given to Create.
 */
using System;
using System.Collections.Generic;
using Jallador.Algodat;
using Jallador.Math;
using Jallador.Runtime;

namespace Jallador.Rendering
{
    public class BufferInfo : IEquatable<BufferInfo>, IResourceContent, IDisposable
    {
        private Guid m_guid = Guid.Empty;
        private int m_hashCode = 0;
        private Type m_type = null;
        private int m_typeSize = 0;
        private Array m_data = null;
        private bool m_isDynamic = false;
        private long m_resourceID = -1;
        private int m_dataSize = -1;
        private bool m_isDummy = false;
        private Type m_bufferType = null;

        /// <summary>
        /// Byte size of one element for each supported type; the indexer lookups in Create,
        /// CreateEmpty and GetTypeSize throw KeyNotFoundException for any type not listed here.
        /// </summary>
        private static readonly Dictionary<Type, int> m_typeSizeDict = new Dictionary<Type, int>
        {
            { typeof(Int32), 4 },
            { typeof(V4f), 16 },
            { typeof(V3f), 12 },
            { typeof(V2f), 8 },
            { typeof(C4b), 4 },
            { typeof(C4f), 16 }
        };

        public static BufferInfo Create(Array data, Guid guid, bool isDynamic, EventHandler<ResourceLocationArgs> cacheLocationChangedEvent)
        {
            // Element type comes from the array's runtime type, e.g. a V3f[100] gives V3f, 12
            // bytes per element, so DataSize is 1200.
            Type type = data.GetType().GetElementType();

            BufferInfo info = new BufferInfo();
            info.m_isDynamic = isDynamic;
            info.m_data = data;
            info.m_typeSize = m_typeSizeDict[type];
            info.m_dataSize = data.Length * info.m_typeSize;
            info.m_type = type;
            info.m_resourceID = -1;
            info.m_isDummy = false;
            info.m_bufferType = type;
            info.m_cacheLocationChangedEvent = cacheLocationChangedEvent;
            info.m_resourceLocation = default(ResourceLocation);
            info.m_guid = guid;
            // The hash is computed once from the GUID string, which keeps GetHashCode consistent
            // with the GUID-only equality below.
            info.m_hashCode = info.m_guid.ToString().GetHashCode();

            return info;
        }

        /// <summary>
        /// Makes a dynamic placeholder with a fresh GUID and no data; userSize is stored directly
        /// as DataSize, not multiplied by the type size.
        /// </summary>
        public static BufferInfo CreateEmpty(Type type, int userSize)
        {
            BufferInfo info = new BufferInfo();
            info.m_type = type;
            info.m_typeSize = m_typeSizeDict[type];
            info.m_isDynamic = true;
            info.m_resourceID = -1;
            info.m_isDummy = true;
            info.m_dataSize = userSize;
            // A null buffer type lets IsReplaceable accept another buffer of any type.
            info.m_bufferType = null;
            info.m_guid = Guid.NewGuid();
            info.m_hashCode = info.m_guid.ToString().GetHashCode();

            return info;
        }

        public Guid Guid { get { return m_guid; } }
        public Type Type { get { return m_type; } }
        public int TypeSize { get { return m_typeSize; } }
        public int DataSize { get { return m_dataSize; } }
        public bool IsDummy { get { return m_isDummy; } set { m_isDummy = value; } }

        /// <summary>
        /// True only when byte sizes match, this buffer's type is null or equal to the other's, and
        /// the GUIDs differ; e.g. a 1200-byte placeholder is replaceable by a buffer holding
        /// V3f[100].
        /// </summary>
        public Boolean IsReplaceable(BufferInfo other)
        {
            if (this.m_dataSize == other.m_dataSize)
            {
                if ((this.m_bufferType == null) || this.m_bufferType.Equals(other.m_bufferType))
                {
                    if (!this.Equals(other))
                        return true;
                }
            }

            return false;
        }

        public static Int32 GetTypeSize(Type type)
        {
            return m_typeSizeDict[type];
        }

        #region IResourceContent Members

        public Type BufferType { get { return m_bufferType; } }

        public Int64 ResourceID { get { return m_resourceID; } set { m_resourceID = value; } }

        public Boolean IsDynamic { get { return m_isDynamic; } }

        public Array Data
        {
            get { return m_data; }
            set
            {
                if (!m_isDynamic)
                    Report.Warn("buffer is not created dynamic but data has been changed");

                m_data = value;
                // The size is recomputed from the new length using the element size fixed at
                // creation, so the new array is expected to hold the same element type.
                m_dataSize = m_data.Length * m_typeSize;
            }
        }

        public override int GetHashCode()
        {
            return m_hashCode;
        }

        public override bool Equals(object other)
        {
            BufferInfo o = other as BufferInfo;
            if (o == null) return false;
            return m_guid == o.m_guid;
        }

        /// <summary>
        /// Reference check first makes two nulls equal; otherwise only the GUIDs are compared.
        /// </summary>
        public static bool operator ==(BufferInfo a, BufferInfo b)
        {
            if (object.ReferenceEquals(a, b)) return true;
            if (object.ReferenceEquals(a, null)) return false;
            if (object.ReferenceEquals(b, null)) return false;
            return a.m_guid == b.m_guid;
        }

        public static bool operator !=(BufferInfo a, BufferInfo b)
        {
            if (object.ReferenceEquals(a, b)) return false;
            if (object.ReferenceEquals(a, null)) return true;
            if (object.ReferenceEquals(b, null)) return true;
            return a.m_guid != b.m_guid;
        }


        #endregion


        #region IEquatable<BufferInfo> Members

        public bool Equals(BufferInfo other)
        {
            if (object.ReferenceEquals(other, this)) return true;
            if (object.ReferenceEquals(other, null)) return false;

            return other.m_guid == this.m_guid;
        }

        #endregion


        private EventHandler<ResourceLocationArgs> m_cacheLocationChangedEvent = null;

        /// <summary>
        /// The callback fires only when the location actually changes and receives this buffer, its
        /// GUID and the new location.
        /// </summary>
        public void SignalCacheLocationChanged(ResourceLocation location)
        {
            if (this.m_resourceLocation != location)
            {
                this.m_resourceLocation = location;
                if (m_cacheLocationChangedEvent != null)
                    m_cacheLocationChangedEvent(this, new ResourceLocationArgs(this, this.m_guid, location));
            }
        }

        private bool m_eventRegistered = false;

        public Boolean EventRegistered
        {
            get
            {
                return m_eventRegistered;
            }
            set
            {
                m_eventRegistered = value;
            }
        }

        private ResourceLocation m_resourceLocation;
        public ResourceLocation ResourceLocation
        {
            get { return m_resourceLocation; }
            // Assigning here updates the location without invoking the callback.
            set { this.m_resourceLocation = value; }
        }

        /// <summary>
        /// Drops the callback and clears the registration flag so no later location change notifies
        /// anyone; data, size and location are left as they are.
        /// </summary>
        public void Dispose()
        {
            m_cacheLocationChangedEvent = null;
            m_eventRegistered = false;
        }
    }
}
