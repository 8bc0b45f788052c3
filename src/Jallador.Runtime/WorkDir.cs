using System;

namespace Jallador.Runtime
{
    /// <summary>
    /// The application's working (data) directory; the current directory unless set.
    /// </summary>
    public static class WorkDir
    {
        private static string s_name = Environment.CurrentDirectory;

        /// <summary>
        /// The directory (may be null).
        /// </summary>
        public static string Name
        {
            get { return s_name; }
            set { s_name = value; }
        }
    }
}
