/*
 * Holds the creation settings of a GPU buffer, and a subclass that adds size and layout data that
 * is filled in later. The base constructor checks that the dynamic flag and the Dynamic usage
 * agree in both directions. ConcreteBufferProperties copies those settings from an existing
 * instance. It leaves the sizes at -1 and the element type null until callers assign them.
 */
using System;

namespace Jallador.Rendering.Resources
{
    public class BufferProperties
    {
        public readonly bool Dynamic;
        public readonly BindFlags BindFlags;
        public readonly CpuAccessFlags CpuAccessFlags;
        public readonly ResourceUsage ResourceUsage;

        /// <summary>
        /// Copies the four settings without re-running the constructor checks; a null props throws
        /// NullReferenceException.
        /// </summary>
        public BufferProperties(BufferProperties props)
        {
            Dynamic = props.Dynamic;
            BindFlags = props.BindFlags;
            CpuAccessFlags = props.CpuAccessFlags;
            ResourceUsage = props.ResourceUsage;
        }

        public BufferProperties(bool @dynamic, BindFlags flags, CpuAccessFlags accessFlags, ResourceUsage usage)
        {
            // Together with the next check, either side being Dynamic requires the other; for
            // example, dynamic=true with any other usage throws.
            if(usage == ResourceUsage.Dynamic && !@dynamic) throw new ArgumentException("Resource usage is Dynamic but the buffer is not.");
            if (@dynamic && usage != ResourceUsage.Dynamic) throw new ArgumentException("Buffer is dynamic but usage is not dynamic.");

            Dynamic = @dynamic;
            BindFlags = flags;
            CpuAccessFlags = accessFlags;
            ResourceUsage = usage;
            Dynamic = usage == ResourceUsage.Dynamic;
        }
    }

    public class ConcreteBufferProperties : BufferProperties
    {
        private Type m_elementType;
        /// <summary>
        /// -1 means "not yet known"; the setters accept any value, including -1 again.
        /// </summary>
        private int m_sizeInBytes = -1;
        private int m_elementSize = -1;
        private int m_length = -1;

        /// <summary>
        /// Takes only the base settings; the three sizes go back to -1 and ElementType stays null.
        /// </summary>
        public ConcreteBufferProperties(BufferProperties properties)
            : base(properties)
        {
            m_sizeInBytes = -1;
            m_elementSize = -1;
            m_length = -1;
        }

        public int SizeInBytes 
        { 
            get 
            {
                // Reading before a size is assigned throws, so callers must set SizeInBytes first.
                if(m_sizeInBytes == -1) throw new InvalidOperationException("Buffers size is not available at this time. (Buffer has not been uploaded)");
                return m_sizeInBytes;
            } 
            set { m_sizeInBytes = value; }
        }

        public int ElementSize 
        { 
            // Unlike SizeInBytes, ElementSize and Length just return -1 while unset.
            get { return m_elementSize; } 
            set { m_elementSize = value; } 
        }

        public int Length 
        { 
            get { return m_length; } 
            set { m_length = value; }
        }

        public Type ElementType 
        {
            get { return m_elementType; } 
            set {m_elementType = value;}
        }
    }
}
