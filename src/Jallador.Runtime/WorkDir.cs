using System;

namespace Jallador.Runtime
{
    /// <summary>
    /// The application's working (data) directory: the current directory.
    /// </summary>
    public static class WorkDir
    {
        /// <summary>
        /// The directory.
        /// </summary>
        public static string Name
        {
            get { return Environment.CurrentDirectory; }
        }
    }
}
