using Jallador.Algodat;
using System;
using System.Collections.Concurrent;
using System.Drawing.Imaging;
using Jallador.Runtime;

namespace Jallador.Rendering
{
    [RegisterTypeInfo]
    public enum ResourcePool
    {
        VideoMemory,
        Managed,
        /// <summary>
        /// Default is an alias with the same numeric value as VideoMemory, so a switch over
        /// ResourcePool cannot have separate cases for both names.
        /// </summary>
        Default = VideoMemory
    }

    [RegisterTypeInfo]
    public enum LazyResourceUpload
    {
        /// <summary>
        /// None is the zero value, so an unassigned LazyResourceUpload field or a
        /// default-constructed value means no lazy upload.
        /// </summary>
        None,
        Textures,
        All
    }

    public interface IResourceManager : IDisposable
    {
        #region Properties
        IResourceCache TextureCache { get; }
        IResourceCache VertexBufferCache { get; }
        IResourceCache IndexBufferCache { get; }
        #endregion

        void DumpAllTexturesToDisk();

        void ForceCollection();

        void StatisticsToFile(string filename);

        void ProfileToFile(string filename);

        #region Requests

        /// <summary>
        /// Request a resource from the resource-manager. If the resource is no part of the manager, it will be added and a id will
        /// be assigned to the resource. Another id will be assigned if the specified resource has been augmented, which can be 
        /// checked using the IAugmentedResource interface.
        /// </summary>
        IResource RequestResource(object data, Guid hash, int priority, bool immediate, bool replaceable, bool shouldReplace);

        /// <summary>
        /// Specifies whether lazy resource upload to the gpu is enabled
        /// </summary>
        LazyResourceUpload LazyResourceUploadEnabled { get; set; }

        /// <summary>
        /// Specifies whether resource-pinning is enabled (very useful for testing)
        /// </summary>
        bool ResourcePinningEnabled { get; set; }
        #endregion

        #region Touches

        /// <summary>
        /// Touches a resource. It may until someone (possibly another thead) tries to pull the resource from the renderer.
        /// </summary>
        void TouchResource(object data, Guid hash);

        #endregion

        #region Aquire

        /// <summary>
        /// Returns a working reference to an resource (can be locked until refernce is disposed) or null if the resource can't be touched anymore.
        /// </summary>
        IResource GetResource(object data, Guid hash);

        #endregion

        #region Advanced
        /// <summary>
        /// Looks up by the same data and key pair that RequestResource registered the resource
        /// under.
        /// </summary>
        ResourceLocation GetResourceLocation(object data, Guid guid);
        #endregion
    }
}
