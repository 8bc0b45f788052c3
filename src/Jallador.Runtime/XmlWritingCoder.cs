using System;
using System.IO;

namespace Jallador.Runtime
{
    /// <summary>
    /// How much debugging information a coder writes.
    /// </summary>
    public enum DebugMode
    {
        None
    }

    /// <summary>
    /// The XML coder of DiskStore's transaction log. XML coding is not supported: <see cref="Code{T}"/> throws.
    /// </summary>
    public sealed class XmlWritingCoder : IDisposable
    {
        private DebugMode m_debugMode;

        /// <summary>
        /// A coder writing to the given stream.
        /// </summary>
        public XmlWritingCoder(Stream stream)
        {
        }

        /// <summary>
        /// How much debugging information is written.
        /// </summary>
        public DebugMode DebugMode
        {
            get { return m_debugMode; }
            set { m_debugMode = value; }
        }

        /// <summary>
        /// Throws NotSupportedException: nothing is written as XML.
        /// </summary>
        public void Code<T>(ref T value)
        {
            throw new NotSupportedException("XML coding is not supported");
        }

        public void Dispose()
        {
        }
    }
}
