using System;

namespace Jallador.Rendering
{
    /// <summary>
    /// Where a resource's data lives.
    /// </summary>
    public enum ResourceLocation
    {
        None,
        VideoMemory
    }

    /// <summary>
    /// Tells that a resource moved to another location.
    /// </summary>
    public class ResourceLocationArgs : EventArgs
    {
        public ResourceLocationArgs(object resource, Guid guid, ResourceLocation location)
        {
        }
    }

    /// <summary>
    /// A resource of the old resource manager.
    /// </summary>
    public interface IResource
    {
    }

    /// <summary>
    /// A cache of the old resource manager.
    /// </summary>
    public interface IResourceCache
    {
        string Statistics { get; }
        void Collect();
    }

    /// <summary>
    /// A resource of the rendering resource manager.
    /// </summary>
    public interface IResourceNew
    {
    }

    /// <summary>
    /// A cache of the rendering resource manager.
    /// </summary>
    public interface IResourceCacheNew
    {
    }
}
