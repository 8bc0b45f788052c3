using System;

namespace Jallador.Runtime
{
    /// <summary>
    /// The priority of a storage operation. Every save currently runs at normal priority.
    /// </summary>
    public enum Priority
    {
        Normal
    }

    /// <summary>
    /// Whether a storage operation blocks until it is done.
    /// </summary>
    public enum WaitMode
    {
        /// <summary>The call returns when the data is written.</summary>
        Synchronous,
        /// <summary>The call returns at once; the data is written on another thread.</summary>
        Ignore
    }

    /// <summary>
    /// Where and how data is stored. Every mode writes the same binary format
    /// (that of <see cref="BinaryWritingCoder"/>) to the given file.
    /// </summary>
    [Flags]
    public enum StorageMode
    {
        Binary = 1,
        Text = 2,
        Db = 4,
        File = 8,
        Cache = 16
    }
}
