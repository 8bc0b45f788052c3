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
    }
}
