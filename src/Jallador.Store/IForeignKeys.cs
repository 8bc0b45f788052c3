namespace Jallador.Store
{
    /// <summary>
    /// An object that refers to other stored objects.
    /// </summary>
    public interface IForeignKeys
    {
    }
}
