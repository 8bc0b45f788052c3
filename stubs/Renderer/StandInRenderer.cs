// Stand-in for the Direct3D renderer (not rebuilt): an IRenderer that computes projection
// matrices for real, opens windowed render forms that paint their clear colour, renders to
// texture targets whose image is a bitmap of the clear colour, and counts draw calls in its
// RendererStatistics. It draws no pixels of geometry; as a managed renderer and resource manager it
// keeps no resources. Members no job calls throw NotSupportedException.
using System;
using System.Collections.Generic;
using System.IO;
using Jallador.Base;
using Jallador.Math;
using Jallador.Rendering.Resources;

namespace Jallador.Rendering.StandIn
{
    public class StandInRenderer : IManagedRenderer, IResourceManager
    {
        private RendererStatistics m_statistics = new RendererStatistics();
        private StandInResourceCache m_textureCache = new StandInResourceCache("texture cache");
        private StandInResourceCache m_vertexBufferCache = new StandInResourceCache("vertex buffer cache");
        private StandInResourceCache m_indexBufferCache = new StandInResourceCache("index buffer cache");

        public StandInRenderer(RendererInitProperties properties)
        {
        }

        #region Statistics

        public bool RendererStatisticsEnabled { get; set; }

        public RendererStatistics RendererStatistics { get { return m_statistics; } }

        public RendererInfo Info { get { throw new NotSupportedException(); } }

        public void AddMemoryPressure(Guid guid, string description, long size) { throw new NotSupportedException(); }

        public void RemoveMemoryPressure(Guid guid) { throw new NotSupportedException(); }

        /// <summary>
        /// The renderer keeps no resources, so it uses no memory of its own.
        /// </summary>
        public string RendererMemoryStatistics { get { return "renderer memory: 0 bytes (the stand-in renderer keeps no resources)"; } }

        #endregion

        #region RenderForms

        public IRenderView CreateWindowedRenderForm(int width, int height, string title)
        {
            return CreateWindowedRenderForm(width, height, title, null);
        }

        /// <summary>
        /// Opens a window that shows the target (or itself, without one).
        /// </summary>
        public IRenderView CreateWindowedRenderForm(int width, int height, string title, IRenderTarget target)
        {
            var form = new StandInRenderForm(width, height, title, target);
            form.Show();
            return form;
        }

        public IRenderView CreateFullscreenRenderForm(int width, int height, string title) { throw new NotSupportedException(); }

        /// <summary>
        /// Opens a maximised window without border (the display mode is not changed).
        /// </summary>
        public IRenderView CreateFullscreenRenderForm(int width, int height, string title, IRenderTarget target)
        {
            var form = new StandInRenderForm(width, height, title, target) { FormBorderStyle = System.Windows.Forms.FormBorderStyle.None, WindowState = System.Windows.Forms.FormWindowState.Maximized };
            form.Show();
            return form;
        }

        public IDockableRenderView CreateDockableRenderView(int floatingWidth, int floatingHeight, string title) { throw new NotSupportedException(); }

        public IDockableRenderView CreateDockableRenderView(int floatingWidth, int floatingHeight, string title, IRenderTarget target) { throw new NotSupportedException(); }

        public IRenderView CreateRenderControl(int width, int height) { throw new NotSupportedException(); }

        /// <summary>
        /// A control of the caller's form renders as it is (nothing to set up).
        /// </summary>
        public void InitRenderControl(IRenderView view) { }

        public IRenderToTextureTarget CreateRenderToTextureTarget(int width, int height)
        {
            return new StandInRenderToTextureTarget(width, height);
        }

        public IRenderToTextureTarget CreateRenderToTextureTarget(int width, int height, RenderTargetProperties properties)
        {
            return new StandInRenderToTextureTarget(width, height);
        }

        #endregion

        #region Shaders, textures, buffers

        public IShaderSourceProvider ShaderSourceProvider { get { throw new NotSupportedException(); } }

        public ISurface CreateSurface(string surfaceIdentifier, CustomShaderSource customShaderSource, string surfaceSource,
            Dictionary<string, string> shaderIncludeCandidates, IRenderingResourceManager resourceManager)
        {
            return new StandInSurface();
        }

        public void RemoveSurface(string surfaceIdentifier) { throw new NotSupportedException(); }

        public int SurfaceGeneration(string surfaceIdentifier) { throw new NotSupportedException(); }

        public void UpdateSurface(string surfaceIdentifier) { throw new NotSupportedException(); }

        public void DisposeTexture(Texture texture) { throw new NotSupportedException(); }

        public bool ForceBufferDisposal { get; set; }

        public object CreateBuffer(Array data, Guid guid, bool isDynamic, EventHandler<ResourceLocationArgs> cacheLocationChangedEvent) { throw new NotSupportedException(); }

        public void UpdateBuffer(object declaration, Array data, ShaderSemantic semantic) { throw new NotSupportedException(); }

        public bool PrepareBuffer(object buffer, ShaderSemantic semantic, bool outputEnabled) { throw new NotSupportedException(); }

        public bool PrepareBuffers(object declaration, bool outputEnabled) { throw new NotSupportedException(); }

        public Guid GetBufferGuid(object buffer) { throw new NotSupportedException(); }

        public void UnbindAllBuffers() { throw new NotSupportedException(); }

        public object CreateBufferDeclaration() { throw new NotSupportedException(); }

        public void DisposeBufferDeclaration(object bufferDeclaration, bool disposeBuffers) { throw new NotSupportedException(); }

        #endregion

        #region Draw calls

        public void DrawPrimitives(GeometryMode mode, object bufferDeclaration, bool isIndexed) { throw new NotSupportedException(); }

        public void DrawPrimitives(GeometryMode mode, object bufferDeclaration, int elementOffset, int primitivesCount, bool isIndexed)
        {
            if (!RendererStatisticsEnabled) return;
            m_statistics.DrawCallCountInc();
            m_statistics.IncreasePrimitiveCount(primitivesCount);
        }

        public void BeginScene() { }

        public void EndScene() { }

        #endregion

        #region Projections (columns; view space: +z in front, depth 0 at near, 1 at far)

        public M44d CreateOrthographicProjection(double left, double right, double bottom, double top, double near, double far, bool leftHanded)
        {
            return new M44d(
                new V4d(2 / (right - left), 0, 0, 0),
                new V4d(0, 2 / (top - bottom), 0, 0),
                new V4d(0, 0, 1 / (far - near), 0),
                new V4d((left + right) / (left - right), (top + bottom) / (bottom - top), near / (near - far), 1));
        }

        public M44d CreatePerspectiveProjection(double left, double right, double bottom, double top, double near, double far, bool leftHanded)
        {
            return new M44d(
                new V4d(2 * near / (right - left), 0, 0, 0),
                new V4d(0, 2 * near / (top - bottom), 0, 0),
                new V4d((left + right) / (left - right), (top + bottom) / (bottom - top), far / (far - near), 1),
                new V4d(0, 0, near * far / (near - far), 0));
        }

        #endregion

        #region Rasterizer state

        public FillMode FillMode { get; set; }

        public CullMode CullMode { get; set; }

        public BlendMode BlendMode { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }

        public AlphaTestMode AlphaTestMode { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }

        public StencilTestMode StencilTestMode { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }

        public DepthTestMode DepthTestMode { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }

        public bool PointSpriteEnabled { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }

        public bool ForceImmediateRendering { get; set; }

        public AntiAliasingMode AntiAliasingMode { get; set; }

        #endregion

        #region Events

        public event EventHandler DeviceChanged { add { throw new NotSupportedException(); } remove { throw new NotSupportedException(); } }
        public event EventHandler DeviceReset { add { throw new NotSupportedException(); } remove { throw new NotSupportedException(); } }
        public event EventHandler DeviceDisposing { add { throw new NotSupportedException(); } remove { throw new NotSupportedException(); } }
        public event EventHandler DeviceLost { add { throw new NotSupportedException(); } remove { throw new NotSupportedException(); } }

        #endregion

        #region Resource management

        public CacheElements DummyCacheElements { get; set; }

        public void InitManagedRenderer(int minLifetime, long maxTexUploadPerFrame, long maxBufUploadPerFrame,
            int delayAfterTexUpload, int delayAfterBufUpload, ResourcePool texPool, ResourcePool bufPool) { }

        public IResourceCache TextureCache { get { return m_textureCache; } }

        public IResourceCache VertexBufferCache { get { return m_vertexBufferCache; } }

        public IResourceCache IndexBufferCache { get { return m_indexBufferCache; } }

        /// <summary>
        /// Writes the textures of the texture cache to disk: it holds none, so no file is written.
        /// </summary>
        public void DumpAllTexturesToDisk() { }

        /// <summary>
        /// Writes the statistics of the three caches to the file, a line each.
        /// </summary>
        public void StatisticsToFile(string filename)
        {
            File.WriteAllLines(filename, new[] { m_textureCache.Statistics, m_vertexBufferCache.Statistics, m_indexBufferCache.Statistics });
        }

        /// <summary>
        /// Saves what the caches hold (nothing) as a resource profile, which a
        /// <see cref="ResourceManagerBinding"/> loads as its ResourceProfile.
        /// </summary>
        public void ProfileToFile(string filename)
        {
            Runtime.Storage.Save(new CacheElements(), filename);
        }

        public void ForceCollection() { throw new NotSupportedException(); }

        public IResource RequestResource(object data, Guid hash, int priority, bool immediate, bool replaceable, bool shouldReplace) { throw new NotSupportedException(); }

        public LazyResourceUpload LazyResourceUploadEnabled { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }

        public bool ResourcePinningEnabled { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }

        public void TouchResource(object data, Guid hash) { throw new NotSupportedException(); }

        public IResource GetResource(object data, Guid hash) { throw new NotSupportedException(); }

        public ResourceLocation GetResourceLocation(object data, Guid guid) { throw new NotSupportedException(); }

        #endregion

        public EmptyTexture ExperimentalEmptyTexture { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }

        public void Shutdown() { throw new NotSupportedException(); }

        public void Dispose() { }
    }
}
