/*
 * Defines usage, bind-point and CPU-access options for GPU resources, and a manager contract that
 * creates buffers and textures from data-producing delegates tagged with a Guid. Vertex, index and
 * texture resources are kept in separate caches, and UpdateBuffer points an existing buffer
 * resource at a new Guid and data source.
 */
using Jallador.Algodat;
using System;
using System.Drawing.Imaging;

namespace Jallador.Rendering.Resources
{
    public enum ResourceUsage
    {
        Default = 0,
        Immutable = 1,
        Dynamic = 2,
        Staging = 3
    }

    /// <summary>
    /// Each member is a distinct bit, so members combine with bitwise OR; VertexBuffer |
    /// ShaderResource gives 9.
    /// </summary>
    [Flags]
    public enum BindFlags
    {
        None = 0,
        VertexBuffer = 1,
        IndexBuffer = 2,
        ConstantBuffer = 4,
        ShaderResource = 8,
        StreamOutput = 16,
        RenderTarget = 32,
        DepthStencil = 64
    }

    [Flags]
    public enum CpuAccessFlags
    {
        None = 0,
        Write = 65536,
        Read = 131072
    }

    public interface IRenderingResourceManager
    {
        #region Properties

        IResourceCacheNew VertexBufferCache { get; }

        IResourceCacheNew IndexBufferCache { get; }

        IResourceCacheNew TextureCache { get; }
        #endregion

        #region Create Resource

        IResourceNew CreateBuffer(Guid guid, Func<Array> dataGetter, ShaderSemantic semantic, bool isDynamic);

        void UpdateBuffer(IResourceNew resource, Guid newGuid, Func<Array> dataGetter);

        IResourceNew CreateTexture(Func<Texture> dataGetter, Guid dataGuid, bool isDynamic);
        #endregion
    }
}
