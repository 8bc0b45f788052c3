using System;
using System.Collections.Generic;

namespace Jallador.Runtime
{
    /// <summary>
    /// How the reading coders construct a type: registered with <see cref="Add"/>, for types that
    /// cannot simply be created by a parameterless constructor (for example singletons).
    /// </summary>
    public class TypeInfo
    {
        /// <summary>
        /// How the type is constructed when it is read.
        /// </summary>
        public enum Option
        {
            /// <summary>By the given factory; the coder then reads the fields into what it returns.</summary>
            ConstructWithCode
        }

        private static readonly Dictionary<Type, TypeInfo> s_registry = new Dictionary<Type, TypeInfo>();

        private readonly Type m_type;
        private readonly Func<object> m_factory;

        /// <summary>
        /// The construction of the given type by the given factory.
        /// </summary>
        public TypeInfo(Type type, Option option, Func<object> factory)
        {
            m_type = type;
            m_factory = factory;
        }

        /// <summary>
        /// Registers the type info; a later one for the same type replaces it.
        /// </summary>
        public static void Add(TypeInfo info)
        {
            lock (s_registry) s_registry[info.m_type] = info;
        }

        /// <summary>
        /// The registered factory of the type, or null.
        /// </summary>
        internal static Func<object> FactoryOf(Type type)
        {
            TypeInfo info;
            lock (s_registry)
                return s_registry.TryGetValue(type, out info) ? info.m_factory : null;
        }
    }
}
