#region Imports

using Jallador.Algodat;
using Jallador.Base;
using Jallador.Runtime;
using Jallador.Math;
using Jallador.Rendering.Resources;
using System;
using System.Collections.Generic;
using System.Drawing;

#endregion

namespace Jallador.Rendering
{

    #region ENUMS - NEW API

    /// <summary>
    /// Packed value: bits 0 to 15 hold the base semantic, bits 16 to 23 the index, and bit 24 marks
    /// per-instance data. The parts don't overlap, so + acts like |.
    /// </summary>
    public enum ShaderSemantic
    {
        BiNormal = 0x0001,
        BlendIndices = 0x0002,
        BlendWeight = 0x0003,
        Color = 0x0004,
        Normal = 0x0005,
        Position = 0x0006,
        PositionT = 0x0007,
        PSize = 0x0008,
        Tangent = 0x0009,
        TexCoord = 0x000A,
        Indices = 0x000B,

        /// <summary>
        /// Index0 is 0, so TexCoord0 has the same value as TexCoord.
        /// </summary>
        Index0 = 0x00000000,
        Index1 = 0x00010000,
        Index2 = 0x00020000,
        Index3 = 0x00030000,
        Index4 = 0x00040000,
        Index5 = 0x00050000,
        Index6 = 0x00060000,
        Index7 = 0x00070000,
        Index8 = 0x00080000,
        Index9 = 0x00090000,
        Index10 = 0x000A0000,
        Index11 = 0x000B0000,
        Index12 = 0x000C0000,
        Index13 = 0x000D0000,
        Index14 = 0x000E0000,
        Index15 = 0x000F0000,

        /// <summary>
        /// Lies outside SemanticMask, so masking with SemanticMask strips the per-instance bit.
        /// </summary>
        PerInstance = 0x01000000,

        /// <summary>
        /// Example: TexCoord3 = 0x000A + 0x00030000 = 0x0003000A. Its base is 0x000A, and (value
        /// &amp; IndexMask) &gt;&gt; 16 gives 3.
        /// </summary>
        TexCoord0 = TexCoord + Index0,
        TexCoord1 = TexCoord + Index1,
        TexCoord2 = TexCoord + Index2,
        TexCoord3 = TexCoord + Index3,
        TexCoord4 = TexCoord + Index4,
        TexCoord5 = TexCoord + Index5,
        TexCoord6 = TexCoord + Index6,
        TexCoord7 = TexCoord + Index7,

        IndexMask = 0x00ff0000,
        BaseMask = 0x0000ffff,
        /// <summary>
        /// Equals 0x00FFFFFF.
        /// </summary>
        SemanticMask = IndexMask + BaseMask,

        /// <summary>
        /// Shares the value 0 with Index0. Base semantics start at 1, so a base part of 0 means no
        /// semantic.
        /// </summary>
        Undefined = 0x00000000,
    }

    /// <summary>
    /// For easy mapping between native and jalladors enums, the values correspond the ones in stencilop_t
    /// </summary>
    [RegisterTypeInfo]
    public enum StencilOperation
    {
        /// <summary>
        /// Values follow declaration order from 0 to 7 and are meant to match the native values.
        /// Reordering members changes the mapping.
        /// </summary>
        Keep,
        Zero,
        Replace,
        IncrementClamp,
        DecrementClamp,
        Invert,
        Increment,
        Decrement
    }

    [RegisterTypeInfo]
    public enum LightSourceType
    {
        Directional,
        Point,
        Spot
    }

    [RegisterTypeInfo]
    public enum TextureAddressMode
    {
        /// <summary>
        /// Numbering starts at 1, so default(TextureAddressMode), which is 0, is none of the named
        /// modes.
        /// </summary>
        WRAP = 1,
        MIRROR = 2,
        CLAMP = 3,
        BORDER = 4,
        MIRRORONCE = 5
    }

    [RegisterTypeInfo]
    public enum TransformMode
    {
        Model,
        View,
        Projection
    }

    #endregion

    /// <summary>
    /// A high-level Renderer abstraction. There are different implementations of that interface
    /// for each supported platform. A renderer is used to create RenderViews, which can be used
    /// as render-targets. It also is used to setup the render-pipeline and-state.
    /// </summary>
    public interface IRenderer : IDisposable
    {
        #region Statistics

        /// <summary>
        /// Should the renderer collect rendering statistics?
        /// </summary>
        bool RendererStatisticsEnabled { get; set; }

        /// <summary>
        /// Returns the renderers statistics. NOTE: The renderer has to be enabled to 
        /// collect rendering statistics (via RendererStatisticsEnabled)
        /// </summary>
        RendererStatistics RendererStatistics { get; }

        /// <summary>
        /// Returns the renderers informations
        /// </summary>
        RendererInfo Info { get; }

        /// <summary>
        /// Informs the renderer that some resource is using
        /// some of the rednerers memory. Always pass unique guids.
        /// </summary>
        void AddMemoryPressure(Guid guid, string description, long size);

        /// <summary>
        /// Informs the renderer that some resource does no longer use
        /// some of the rednerers memory. Always pass unique guids.
        /// </summary>
        void RemoveMemoryPressure(Guid guid);

        /// <summary>
        /// Returns the current renderer memory statistics
        /// </summary>
        string RendererMemoryStatistics { get; }

        #endregion

        #region RenderForms

        /// <summary>
        /// Create a windowed RenderForm, managed by the renderer instance.
        /// </summary>
        IRenderView CreateWindowedRenderForm(int width, int height, string title);

        /// <summary>
        /// Create a windowed RenderForm, managed by the renderer instance.
        /// </summary>
        IRenderView CreateWindowedRenderForm(int width, int height, string title, IRenderTarget target);

        /// <summary>
        /// Create a fullscreen RenderForm, managed by the renderer instance.
        /// </summary>
        IRenderView CreateFullscreenRenderForm(int width, int height, string title);

        /// <summary>
        /// Create a fullscreen RenderForm, managed by the renderer instance.
        /// </summary>
        IRenderView CreateFullscreenRenderForm(int width, int height, string title, IRenderTarget target);

        /// <summary>
        /// Create a dockable RenderForm, managed by the renderer instance.
        /// </summary>
        IDockableRenderView CreateDockableRenderView(int floatingWidth, int floatingHeight, string title);

        /// <summary>
        /// Create a dockable RenderForm, managed by the renderer instance.
        /// </summary>
        IDockableRenderView CreateDockableRenderView(int floatingWidth, int floatingHeight, string title, IRenderTarget target);

        /// <summary>
        /// Create a base Control with a canvas to create a RenderView from.
        /// </summary>
        IRenderView CreateRenderControl(int width, int height);

        /// <summary>
        /// Initialize the canvas of a previously created render control.
        /// </summary>
        void InitRenderControl(IRenderView view);

        /// <summary>
        /// Create a render-to-texture target
        /// </summary>
        IRenderToTextureTarget CreateRenderToTextureTarget(int width, int height);

        /// <summary>
        /// Create a render-to-texture target with special properties
        /// </summary>
        IRenderToTextureTarget CreateRenderToTextureTarget(int width, int height, RenderTargetProperties properties);
        #endregion

        #region ShaderSetup

        /// <summary>
        /// Returns the shader-source provider for the renderer
        /// </summary>
        IShaderSourceProvider ShaderSourceProvider { get; }

        /// <summary>
        /// Create a surface from any renderer-specific surface string or directly using a custom shader description
        /// </summary>
        ISurface CreateSurface(
            string surfaceIdentifier,
            CustomShaderSource customShaderSource,
            string surfaceSource,
            Dictionary<string, string> shaderIncludeCandidates,
            IRenderingResourceManager resourceManager);

        /// <summary>
        /// Remove surface from renderer
        /// </summary>
        void RemoveSurface(string surfaceIdentifier);

        /// <summary>
        /// Returns the generation of a surface
        /// </summary>
        int SurfaceGeneration(string surfaceIdentifier);

        /// <summary>
        /// Mark surface as dirty (if it needs to be recompiled)
        /// </summary>
        void UpdateSurface(string surfaceIdentifier);

        #endregion

        #region Textures

        /// <summary>
        /// Deletes an existing texture
        /// </summary>
        void DisposeTexture(Texture texture);

        #endregion

        #region Buffers

        /// <summary>
        /// Force Buffers of a BufferDeclaration to be pulled and released from/to the card instantly. This has been added to fix a reflection bug by forcing it.
        /// If this is disabled, the normal amortization is performed. Preferably set this to true before pulling a buffer declaration and to false afterwards.
        /// </summary>
        bool ForceBufferDisposal { get; set; }

        /// <summary>
        /// Creates a renderer-specific, unmodifiable buffer-object from a data array
        /// </summary>
        object CreateBuffer(Array data, Guid guid, bool isDynamic, EventHandler<ResourceLocationArgs> cacheLocationChangedEvent);

        /// <summary>
        /// Updates the given buffer with a new data array. The buffer needs to be marked with IsDynamic=true in order to work.
        /// </summary>
        void UpdateBuffer(object declaration, Array data, ShaderSemantic semantic);

        /// <summary>
        /// Makes sure the buffer is ready to be pulled onto the card.
        /// </summary>
        bool PrepareBuffer(object buffer, ShaderSemantic semantic, bool outputEnabled);

        /// <summary>
        /// Makes sure all buffers in the specified declaration is ready to be pulled onto the card
        /// </summary>
        bool PrepareBuffers(object declaration, bool outputEnabled);

        /// <summary>
        /// Gets the Guid from a buffer. Useful to find out if a buffer(guid) has been changed.
        /// </summary>
        Guid GetBufferGuid(object buffer);


        /// <summary>
        /// Binds all previously bound buffers back to their respective data sources.
        /// </summary>
        void UnbindAllBuffers();

        #endregion

        #region Draw Calls

        object CreateBufferDeclaration();

        /// <summary>
        /// The declaration is typed object, so the compiler does not check that it came from
        /// CreateBufferDeclaration.
        /// </summary>
        void DisposeBufferDeclaration(object bufferDeclaration, bool disposeBuffers);

        /// <summary>
        /// Draws a list of triangles using the provided bufferDeclaration currently index based or not index-based
        /// </summary>
        void DrawPrimitives(GeometryMode mode, object bufferDeclaration, bool isIndexed);

        /// <summary>
        /// Draws immediate mode stream of triangles using the provided bufferDeclaration, currently index based or not index-based
        /// </summary>
        void DrawPrimitives(GeometryMode mode, object bufferDeclaration, int elementOffset, int primitivesCount, bool isIndexed);

        void BeginScene();

        void EndScene();
        #endregion

        #region Transform-Helpers

        /// <summary>
        /// The bounds describe the view volume, and leftHanded selects the handedness of the
        /// returned matrix.
        /// </summary>
        M44d CreateOrthographicProjection(double left, double right, double bottom, double top, double near, double far, bool leftHanded);
        M44d CreatePerspectiveProjection(double left, double right, double bottom, double top, double near, double far, bool leftHanded);

        #endregion

        #region Rasterizer State

        /// <summary>
        /// Define how to fill the polygon
        /// </summary>
        FillMode FillMode { get; set; }

        /// <summary>
        /// Define which side(s) of polygons should be culled
        /// </summary>
        CullMode CullMode { get; set; }

        /// <summary>
        /// Define how alpha blending should happen
        /// </summary>
        BlendMode BlendMode { get; set; }

        /// <summary>
        /// Define how alpha testing should happen. Alpha testing guarantees that fragments, that don't pass the test, will neither write color, depth nor stencil.
        /// </summary>
        AlphaTestMode AlphaTestMode { get; set; }

        /// <summary>
        /// Define if and how the stencil should be used
        /// </summary>
        StencilTestMode StencilTestMode { get; set; }

        /// <summary>
        /// Define if and how to test depth
        /// </summary>
        DepthTestMode DepthTestMode { get; set; }

        /// <summary>
        /// Define if any calls to draw points are interpreted as sprites or just a usual point
        /// </summary>
        bool PointSpriteEnabled { get; set; }

        /// <summary>
        /// Define whether to use immediate rendering when transferring geometry data or the immutable buffers (which should be faster)
        /// </summary>
        bool ForceImmediateRendering { get; set; }

        AntiAliasingMode AntiAliasingMode { get; set; }

        #endregion

        #region Events

        event EventHandler DeviceChanged;
        event EventHandler DeviceReset;
        event EventHandler DeviceDisposing;
        event EventHandler DeviceLost;

        #endregion

        EmptyTexture ExperimentalEmptyTexture { get; set; }
        void Shutdown();
    }

    /// <summary>
    /// Adds a resource-based buffer path next to the object-based buffer calls of IRenderer.
    /// </summary>
    public interface IRendererNew : IRenderer
    {
        /// <summary>
        /// Creates a resource-manager with attached cache for the current renderer
        /// </summary>
        IRenderingResourceManager CreateRenderingResourceManager();

        /// <summary>
        /// Sets a buffer already derived from a resource
        /// </summary>
        void BindBufferResource(IResourceNew resource, ShaderSemantic semantic);

        void BindBufferResourceFromDeclaration(object bufferDeclaration);

        /// <summary>
        /// Binds all previously bound buffers back to their respective data sources.
        /// </summary>
        void UnbindAllBufferResources();

        #region Draw Calls

        object CreateBufferDeclarationFromResources();

        /// <summary>
        /// Unlike DisposeBufferDeclaration, this takes the surface the declaration was bound with.
        /// </summary>
        void DisposeBufferDeclarationNew(object bufferDeclaration, ISurface boundSurface);

        /// <summary>
        /// Draws a list of triangles using the already created non-disposed bufferDeclaration which should also be index-based including an additional offset to the indices
        /// </summary>
        void DrawPrimitivesResources(GeometryMode mode, object bufferDeclaration, int indicesOffset, int indicesCount);

        /// <summary>
        /// Draws a list of triangles using the already created non-disposed bufferDeclaration which should also be index-based
        /// </summary>
        void DrawPrimitivesResources(GeometryMode mode, object bufferDeclaration);

        /// <summary>
        /// Draws a list of triangles using the specified triangle count, since this mode is only generic it can only be
        /// used for programmed geometry, for instance fullscreen quads. Furthermore no offsets can be specified.
        /// </summary>
        void DrawPrimitivesGeneric(GeometryMode mode, int elementCount);

        #endregion
    }
}
