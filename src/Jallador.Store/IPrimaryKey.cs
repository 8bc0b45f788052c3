namespace Jallador.Store
{
    /// <summary>
    /// An object identified by a primary key.
    /// </summary>
    public interface IPrimaryKey
    {
    }
}
