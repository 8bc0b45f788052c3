namespace Jallador.State
{
    /// <summary>
    /// The short form of <see cref="IState.SetFrom"/>.
    /// </summary>
    public static class IStateSetFromExtensions
    {
        /// <summary>
        /// Takes the value of the other state and raises Changed.
        /// </summary>
        public static void SetFrom(this IState self, IState other)
        {
            self.SetFrom(other, true);
        }
    }
}
