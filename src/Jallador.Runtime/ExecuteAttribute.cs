using System;

namespace Jallador.Runtime
{
    /// <summary>
    /// Marks a static method without parameters that runs once at start
    /// (see <see cref="JalladorExtensibility.RunExecuteMethods"/>).
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ExecuteAttribute : Attribute
    {
    }
}
