/*
 * Serves shader source text from a debug folder under the working directory and reports edits to
 * `.fx` files in that folder. The file watcher is set up only if the folder exists when the object
 * is built. When a file changes, its handler strips the suffix from the file name and passes the
 * base name to the `dataModified` callback through `UpdateSource`. `SourceFromName` reads from
 * disk on every call, so text read after that callback reflects the edit. `Dispose` releases the
 * watcher.
 */
using System;
using System.IO;
using Jallador.Rendering.Hlsl.Properties;
using Jallador.Runtime;
using System.Threading;

namespace Jallador.Rendering.Hlsl
{
    public class HlslDebugShaderSourceProvider : IShaderSourceProvider, IDisposable
    {
        private readonly Action<string> m_dataModified;
        private readonly FileSystemWatcher m_fileSystemWatcher;
        /// <summary>
        /// Null when `WorkDir.Name` is null; `SourceFromName` then returns null, and
        /// `Directory.Exists(null)` is false, so no watcher is made.
        /// </summary>
        private static string m_shaderDebugDir = WorkDir.Name != null ? Path.Combine(WorkDir.Name, Property.ShaderDebugDir) : null;
        private string m_suffix = string.Empty;

        public HlslDebugShaderSourceProvider(string suffix, Action<string> dataModified)
        {
            if (Directory.Exists(m_shaderDebugDir))
            {
                m_fileSystemWatcher = new FileSystemWatcher(m_shaderDebugDir, "*.fx");
                m_fileSystemWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite;
                m_fileSystemWatcher.Changed += (obj, arg) =>
                    {
                        // Runs on the watcher's thread and blocks it for 300 ms before notifying,
                        // so a file still being written is less likely to be read half-done.
                        System.Threading.Thread.Sleep(300);
                        string fileName = Path.GetFileNameWithoutExtension(arg.Name);
                        // With suffix "_dbg", "Blur_dbg.fx" and "Blur.fx" both report "Blur". An
                        // empty suffix leaves the name unchanged.
                        string name = fileName.EndsWith(suffix) ? fileName.Substring(0, fileName.Length - suffix.Length) : fileName;
                        UpdateSource(name);
                    };
                m_fileSystemWatcher.EnableRaisingEvents = true;
            }
            m_dataModified = dataModified;
            m_suffix = suffix;
        }

        private void UpdateSource(string name)
        {
            m_dataModified(name);
        }

        public string SourceFromName(string name)
        {
            if (m_shaderDebugDir == null) return null;

            // For name "Blur" and suffix "_dbg", this path is ShaderDebug/Blur_dbg.fx.
            var filename = Path.Combine(m_shaderDebugDir, name + m_suffix + Property.Extension);
            string content;
            if (File.Exists(filename))
            {
                try
                {
                    content = File.ReadAllText(filename);
                }
                catch (IOException)
                {
                    // Retries once after 200 ms, for a file that may still be locked by its
                    // writer. A second `IOException` propagates.
                    Thread.Sleep(200);
                    content = File.ReadAllText(filename);
                }
            }
            else
            {
                // Falls back to the file name without the suffix. Returns null if neither file
                // exists.
                filename = Path.Combine(m_shaderDebugDir, name + Property.Extension);
                return File.Exists(filename) ? File.ReadAllText(filename) : null;
            }
            return content;
        }

        public void Dispose()
        {
            if (m_fileSystemWatcher != null) m_fileSystemWatcher.Dispose();
        }
    }
}
