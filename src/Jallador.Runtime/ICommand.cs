namespace Jallador.Runtime
{
    /// <summary>
    /// A command that a <see cref="CommandQueue"/> runs in one of the kernel's cycles.
    /// </summary>
    public interface ICommand
    {
        void Do(CommandQueue sender);
    }
}
