namespace Jallador.Rendering
{
    /// <summary>
    /// A resource profile: what a resource cache holds, saved to and loaded from a profile file.
    /// </summary>
    public class CacheElements
    {
    }
}
