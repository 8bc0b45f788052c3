using System;

namespace Jallador.Runtime
{
    /// <summary>
    /// Log output of the framework.
    /// </summary>
    public static class Report
    {
        /// <summary>
        /// Writes a formatted line to the console.
        /// </summary>
        public static void Line(string format, params object[] args)
        {
            Console.WriteLine(args.Length == 0 ? format : string.Format(format, args));
        }

        /// <summary>
        /// Writes a formatted line of the given verbosity level to the console.
        /// </summary>
        public static void Line(int level, string format, params object[] args)
        {
            Line(format, args);
        }
    }
}
