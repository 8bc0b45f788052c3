using System.IO;

namespace Jallador.Runtime
{
    /// <summary>
    /// Reads data saved with <see cref="Storage.Save"/>.
    /// </summary>
    public static class Load
    {
        /// <summary>
        /// Reads the object stored in the file (of its saved type, which may derive from T).
        /// </summary>
        public static T As<T>(string fileName)
        {
            using (var stream = File.OpenRead(fileName))
            using (var coder = new BinaryReadingCoder(stream))
            {
                object value = null;
                coder.Code(ref value);
                return (T)value;
            }
        }
    }
}
