using System;

namespace Jallador.Runtime
{
    /// <summary>
    /// Marks a type for the runtime type registry.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum)]
    public class RegisterTypeInfoAttribute : Attribute
    {
    }
}
