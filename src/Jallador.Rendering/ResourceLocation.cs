using System;

namespace Jallador.Rendering
{
    /// <summary>
    /// Where a resource's data lives.
    /// </summary>
    public enum ResourceLocation
    {
        None,
        SystemMemory,
        VideoMemory
    }

    /// <summary>
    /// Tells that a resource moved to another location.
    /// </summary>
    public class ResourceLocationArgs : EventArgs
    {
        public object Resource;
        public Guid Guid;
        public ResourceLocation Location;

        public ResourceLocationArgs(object resource, Guid guid, ResourceLocation location)
        {
            Resource = resource;
            Guid = guid;
            Location = location;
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
