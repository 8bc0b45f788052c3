using System;

namespace Jallador.Runtime
{
    /// <summary>
    /// Log output of the framework: lines, warnings and (timed) nested sections, on the console.
    /// </summary>
    public static class Report
    {
        [ThreadStatic]
        private static System.Collections.Generic.Stack<Tup<string, DateTime>> s_sections;

        /// <summary>
        /// Writes an empty line to the console.
        /// </summary>
        public static void Line()
        {
            Line(string.Empty);
        }

        /// <summary>
        /// Writes a formatted line to the console.
        /// </summary>
        public static void Line(string format, params object[] args)
        {
            var indent = new string(' ', s_sections == null ? 0 : 2 * s_sections.Count);
            Console.WriteLine(indent + (args.Length == 0 ? format : string.Format(format, args)));
        }

        /// <summary>
        /// Writes a formatted line of the given verbosity level to the console.
        /// </summary>
        public static void Line(int level, string format, params object[] args)
        {
            Line(format, args);
        }

        /// <summary>
        /// Writes a named value ("name: value") to the console.
        /// </summary>
        public static void Value(string name, string value)
        {
            Line("{0}: {1}", name, value);
        }

        public static void Warn(string format, params object[] args)
        {
            Line("WARNING: " + (args.Length == 0 ? format : string.Format(format, args)));
        }

        /// <summary>
        /// Starts a section: its lines are indented until <see cref="End()"/>.
        /// </summary>
        public static void Begin(string format, params object[] args)
        {
            Line(format, args);
            if (s_sections == null) s_sections = new System.Collections.Generic.Stack<Tup<string, DateTime>>();
            s_sections.Push(Tup.Create(args.Length == 0 ? format : string.Format(format, args), DateTime.Now));
        }

        /// <summary>
        /// Starts a section whose end reports the time it took.
        /// </summary>
        public static void BeginTimed(string format, params object[] args)
        {
            Begin(format, args);
        }

        public static void BeginTimed(int level, string format, params object[] args)
        {
            Begin(format, args);
        }

        /// <summary>
        /// Ends the current section, with the seconds it took.
        /// </summary>
        public static void End()
        {
            if (s_sections == null || s_sections.Count == 0) return;
            var section = s_sections.Pop();
            Line("{0}: {1:0.000} s", section.E0, (DateTime.Now - section.E1).TotalSeconds);
        }

        public static void End(int level)
        {
            End();
        }

        public static void End(int level, string text)
        {
            End();
        }
    }
}
