using System;
using System.IO;
using System.Threading;

namespace Jallador.Runtime
{
    /// <summary>
    /// One file write of <see cref="Storage.Save"/>, and its cancel handle. onFinished runs exactly
    /// once: after the write (or its failure or a cancellation by the token) on the writing thread,
    /// or inside <see cref="Dispose"/> if that cancels the write first.
    /// </summary>
    internal sealed class PendingSave : IDisposable
    {
        private readonly object m_lock = new object();
        private readonly string m_fileName;
        private readonly CancellationToken m_token;
        private byte[] m_data;
        private Action m_onFinished;
        private bool m_cancelled;
        private bool m_written;

        public PendingSave(byte[] data, string fileName, CancellationToken token, Action onFinished)
        {
            m_data = data;
            m_fileName = fileName;
            m_token = token;
            m_onFinished = onFinished;
        }

        private bool IsCancelled
        {
            get { return m_cancelled || m_token.IsCancellationRequested; }
        }

        /// <summary>
        /// Writes the data to a temporary file and moves it to the file name, unless cancelled.
        /// </summary>
        public void Run()
        {
            string temp = null;
            try
            {
                if (IsCancelled) return;
                temp = m_fileName + "." + Guid.NewGuid().ToString("N") + ".tmp";
                File.WriteAllBytes(temp, m_data);
                lock (m_lock)
                {
                    if (IsCancelled) return;
                    if (File.Exists(m_fileName)) File.Replace(temp, m_fileName, null);
                    else File.Move(temp, m_fileName);
                    temp = null;
                    m_written = true;
                }
            }
            finally
            {
                m_data = null;
                if (temp != null && File.Exists(temp)) File.Delete(temp);
                Finish(false);
            }
        }

        /// <summary>
        /// Cancels the write if it is not yet done; then runs onFinished here.
        /// </summary>
        public void Dispose()
        {
            Finish(true);
        }

        private void Finish(bool cancel)
        {
            Action onFinished;
            lock (m_lock)
            {
                if (cancel)
                {
                    if (m_written) return;
                    m_cancelled = true;
                }
                onFinished = m_onFinished;
                m_onFinished = null;
            }
            if (onFinished != null) onFinished();
        }
    }
}
