using System;
using System.IO;

namespace Jallador.Runtime
{
    /// <summary>
    /// Extensions on types.
    /// </summary>
    public static class TypeExtensions
    {
        /// <summary>
        /// The full name of the type, usable as a file name (characters a file name cannot hold become '_').
        /// </summary>
        public static string GetCanonicalName(this Type type)
        {
            return string.Join("_", type.FullName.Split(Path.GetInvalidFileNameChars()));
        }
    }
}
