using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Jallador.Runtime
{
    /// <summary>
    /// Scans Jallador and the loaded assemblies that build on it.
    /// </summary>
    public static class JalladorExtensibility
    {
        private static bool s_executed = false;

        /// <summary>
        /// Runs every static method marked [Execute], once. Kernel's static constructor calls it.
        /// </summary>
        public static void RunExecuteMethods()
        {
            if (s_executed) return;
            s_executed = true;
            foreach (var type in Types)
                foreach (var method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    if (method.IsDefined(typeof(ExecuteAttribute), false)) method.Invoke(null, null);
        }

        /// <summary>
        /// The non-abstract classes derived from the given one.
        /// </summary>
        public static IEnumerable<Type> GetAllClassesInheritingFrom(Type baseClass)
        {
            return Types.Where(t => t.IsClass && !t.IsAbstract && t.IsSubclassOf(baseClass)).ToArray();
        }

        /// <summary>
        /// The non-abstract classes that implement the given interface.
        /// </summary>
        public static IEnumerable<Type> GetAllClassesImplementingInterface(Type interfaceType)
        {
            return Types.Where(t => t.IsClass && !t.IsAbstract && interfaceType.IsAssignableFrom(t)).ToArray();
        }

        /// <summary>
        /// The types of Jallador and of the loaded assemblies that reference it.
        /// </summary>
        private static IEnumerable<Type> Types
        {
            get
            {
                var jallador = typeof(JalladorExtensibility).Assembly;
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (assembly != jallador && !assembly.GetReferencedAssemblies().Any(a => a.Name == jallador.GetName().Name))
                        continue;
                    Type[] types;
                    try { types = assembly.GetTypes(); }
                    catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                    foreach (var type in types) yield return type;
                }
            }
        }
    }
}
