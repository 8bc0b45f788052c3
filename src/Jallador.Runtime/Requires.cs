using System;

namespace Jallador.Runtime
{
    /// <summary>
    /// Checks of arguments and preconditions.
    /// </summary>
    public static class Requires
    {
        public static void That(bool condition)
        {
            if (!condition) throw new ArgumentException("requirement not met");
        }

        /// <summary>
        /// Throws if the value is null.
        /// </summary>
        public static void NotNull(object value)
        {
            if (value == null) throw new ArgumentNullException();
        }

        /// <summary>
        /// Throws if the string is null or empty.
        /// </summary>
        public static void NotEmpty(string value)
        {
            if (string.IsNullOrEmpty(value)) throw new ArgumentException("empty string");
        }
    }
}
