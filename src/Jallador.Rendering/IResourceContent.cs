using System;

namespace Jallador.Rendering
{
    /// <summary>
    /// The data of a buffer resource, as the resource manager uploads it.
    /// </summary>
    public interface IResourceContent
    {
        /// <summary>The element type of the buffer, or null (a placeholder).</summary>
        Type BufferType { get; }

        /// <summary>The id the resource manager gave the resource, -1 if none.</summary>
        long ResourceID { get; set; }

        /// <summary>Whether the data may change after the upload.</summary>
        bool IsDynamic { get; }

        /// <summary>The elements.</summary>
        Array Data { get; set; }
    }
}
