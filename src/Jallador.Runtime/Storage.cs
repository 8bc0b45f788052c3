using System;
using System.IO;
using System.Threading;

namespace Jallador.Runtime
{
    /// <summary>
    /// Saves objects to files, read back with <see cref="Load.As{T}"/>.
    /// </summary>
    public static class Storage
    {
        /// <summary>
        /// Saves the data (coded with <see cref="BinaryWritingCoder"/>) to the file. The data is coded
        /// on the calling thread, so later changes do not reach the file; the file is written to a
        /// temporary file beside it and then moved, so a reader never sees half a file.
        /// </summary>
        /// <param name="data">The object to save; null is allowed.</param>
        /// <param name="fileName">The file name.</param>
        /// <param name="priority">The priority (every save runs at normal priority).</param>
        /// <param name="waitMode">Synchronous: the file is written when the call returns.
        /// Ignore: it is written on another thread.</param>
        /// <param name="mode">The storage mode; every mode writes the same binary format.</param>
        /// <param name="cancellationToken">Cancels the write if it is not yet done.</param>
        /// <param name="onFinished">Called once, when the file is written or the save is cancelled or
        /// failed. With WaitMode.Ignore it never runs on the calling thread before Save returns;
        /// if the returned handle cancels the save, it runs inside its Dispose.</param>
        /// <returns>A handle whose Dispose cancels a write not yet done.</returns>
        public static IDisposable Save(object data, string fileName,
            Priority priority = Priority.Normal, WaitMode waitMode = WaitMode.Synchronous, StorageMode mode = StorageMode.Binary,
            CancellationToken cancellationToken = default(CancellationToken),
            Action onFinished = null)
        {
            byte[] bytes;
            using (var stream = new MemoryStream())
            {
                using (var coder = new BinaryWritingCoder(stream)) coder.Code(ref data);
                bytes = stream.ToArray();
            }

            var save = new PendingSave(bytes, fileName, cancellationToken, onFinished);
            if (waitMode == WaitMode.Synchronous)
                save.Run();
            else
                ThreadPool.QueueUserWorkItem(state =>
                {
                    try { save.Run(); }
                    catch (Exception e) { Report.Line("Storage.Save: writing {0} failed: {1}", fileName, e.Message); }
                });
            return save;
        }
    }
}
