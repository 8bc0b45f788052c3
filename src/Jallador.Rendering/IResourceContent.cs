namespace Jallador.Rendering
{
    /// <summary>
    /// The data of a buffer resource, as the resource manager uploads it.
    /// </summary>
    public interface IResourceContent
    {
    }
}
