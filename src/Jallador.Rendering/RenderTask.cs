using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Jallador.Algodat;
using Jallador.Base;
using Jallador.Math;
using Jallador.Runtime;
using Jallador.SceneGraph;
using Jallador.SceneGraph.Sg;
using Jallador.Store;

namespace Jallador.Rendering
{
    /// <summary>
    /// A task of a <see cref="RenderApplication"/> that renders one view: per frame it runs its
    /// init and control scene graphs (rules only), then renders its renderer, semantic and overlay
    /// scene graphs through the main camera into its render target, and raises
    /// <see cref="PostRendered"/>. Its settings are kept in <see cref="RenderTaskProperties"/>.
    /// </summary>
    public class RenderTask : RenderApplication.ITask
    {
        #region Bounding box

        /// <summary>
        /// The bounding box of the semantic scene graph, which <see cref="SceneGraphBoundingBox"/>
        /// computes whenever asked.
        /// </summary>
        protected class GlobalBoundingBoxAttribute
        {
            /// <summary>
            /// The scene changed: nothing to do, the box is not kept.
            /// </summary>
            public void UpdateRequired()
            {
            }
        }

        #endregion

        /// <summary>
        /// The key of the task in its environment map.
        /// </summary>
        public const string Identifier = "RenderTask";

        protected bool m_taskAdded;
        protected bool m_initialized;
        protected ISg m_defaultControlSg;
        protected ISg m_defaultInitSg;
        protected GlobalBoundingBoxAttribute m_globalBoundingBoxAttr = new GlobalBoundingBoxAttribute();
        protected IResourceManager m_resourceManager;

        private IRenderer m_renderer;
        private IRenderTarget m_renderTarget;
        private TraversalState m_rootState = new TraversalState();
        private RenderTaskProps m_properties = new RenderTaskProps();
        private ISg m_semanticSg = EmptyLeaf.Singleton, m_overlaySg, m_controlSg, m_initSg, m_rendererSg;
        private Camera m_mainCameraInstance;
        private FpsHelper m_fps = new FpsHelper();

        /// <summary>
        /// A task rendering into the target, whose environment map falls back to the parent's (that
        /// of the application); tasks with the same non-empty cache name share their rules.
        /// </summary>
        public RenderTask(IRenderer renderer, IRenderTarget renderTarget, EnvironmentMap parent, string sharedInstanceCacheName)
        {
            m_renderer = renderer;
            m_renderTarget = renderTarget;
            m_resourceManager = renderer as IResourceManager;
            m_rootState.Renderer = renderer;
            m_rootState.CQ = Kernel.CQ;
            if (parent != null)
            {
                m_rootState.SetParentEnvironmentMap(parent);
                if (!string.IsNullOrEmpty(sharedInstanceCacheName))
                {
                    InstanceCache shared;
                    if (!parent.TryGetValueOfType(sharedInstanceCacheName, out shared)) parent[sharedInstanceCacheName] = shared = m_rootState.InstanceCache;
                    m_rootState.InstanceCache = shared;
                }
            }
            EnvironmentMap[Identifier] = this;

            var aspect = (double)renderTarget.Width / System.Math.Max(1, renderTarget.Height);
            MainCameraInstance = new Camera(new PerspectiveCamera(Constant.PiHalf, 0.1, 1000, aspect, renderer),
                new ControllableViewTrafo(new V3d(0, -10, 0), V3d.YAxis, V3d.ZAxis));
        }

        #region Properties

        public TraversalState RootState { get { return m_rootState; } }

        public EnvironmentMap EnvironmentMap { get { return m_rootState.EnvironmentMap; } }

        public RuleMap RuleMap { get { return m_rootState.RuleMap; } }

        public IRenderer Renderer { get { return m_renderer; } }

        public IRenderTarget RenderTarget
        {
            get { return m_renderTarget; }
            set { m_renderTarget = value; }
        }

        /// <summary>
        /// The task's settings, as the task properties panel edits them.
        /// </summary>
        public RenderTaskProps RenderTaskProperties { get { return m_properties; } }

        public ISg SemanticSceneGraph
        {
            get { return m_semanticSg; }
            set { m_semanticSg = value; }
        }

        public ISg OverlaySceneGraph
        {
            get { return m_overlaySg; }
            set { m_overlaySg = value; }
        }

        public ISg ControlSceneGraph
        {
            get { return m_controlSg; }
            set { m_controlSg = value; }
        }

        public ISg InitSceneGraph
        {
            get { return m_initSg; }
            set { m_initSg = value; }
        }

        public ISg RendererSceneGraph
        {
            get { return m_rendererSg; }
            set { m_rendererSg = value; }
        }

        /// <summary>
        /// The bounding box of the semantic scene graph.
        /// </summary>
        public Box3d SceneGraphBoundingBox { get { return m_semanticSg.GetBoundingBox3d(m_rootState); } }

        /// <summary>
        /// The camera the task renders with; its camera and view trafo are in the environment map
        /// as "MainCamera" and "MainViewTrafo".
        /// </summary>
        public Camera MainCameraInstance
        {
            get { return m_mainCameraInstance; }
            set
            {
                m_mainCameraInstance = value;
                EnvironmentMap["MainCamera"] = value.Projection;
                EnvironmentMap["MainViewTrafo"] = value.ViewTrafo;
            }
        }

        public ICamera MainCamera { get { return m_mainCameraInstance.Projection; } }

        public ControllableViewTrafo MainViewTrafo { get { return m_mainCameraInstance.ViewTrafo; } }

        /// <summary>
        /// The frames per second, reported every second.
        /// </summary>
        public bool OverlayFpsEnabled
        {
            get { return EnvironmentMap.Get<bool>("OverlayFpsEnabled"); }
            set { EnvironmentMap["OverlayFpsEnabled"] = value; }
        }

        public bool OverlayPelviBexInfoEnabled
        {
            get { return EnvironmentMap.Get<bool>("OverlayPelviBexInfoEnabled"); }
            set { EnvironmentMap["OverlayPelviBexInfoEnabled"] = value; }
        }

        /// <summary>
        /// A directional light along the view direction while the semantic scene graph is rendered.
        /// </summary>
        public bool HeadLightEnabled
        {
            get { return EnvironmentMap.Get<bool>("HeadLightEnabled"); }
            set { EnvironmentMap["HeadLightEnabled"] = value; }
        }

        /// <summary>
        /// Whether the global axes are shown; this and the settings below are kept in
        /// <see cref="RenderTaskProperties"/>.
        /// </summary>
        public bool ShowGlobalAxes
        {
            get { return m_properties.ShowGlobalAxes; }
            set { m_properties.ShowGlobalAxes = value; }
        }

        public bool ShowGlobalBoundingBox
        {
            get { return m_properties.ShowGlobalBoundingBox; }
            set { m_properties.ShowGlobalBoundingBox = value; }
        }

        public FillMode GlobalFillMode
        {
            get { return m_properties.GlobalFillMode; }
            set { m_properties.GlobalFillMode = value; }
        }

        public CullMode GlobalCullMode
        {
            get { return m_properties.GlobalCullMode; }
            set { m_properties.GlobalCullMode = value; }
        }

        /// <summary>
        /// The colour the render target is cleared to.
        /// </summary>
        public C4f BackgroundColor
        {
            get { return m_properties.BackgroundColor; }
            set { m_properties.BackgroundColor = value; }
        }

        #endregion

        #region ITask

        /// <summary>
        /// Runs the init and control scene graphs, renders a frame (once initialised, while the
        /// target is active) and raises <see cref="PostRendered"/>.
        /// </summary>
        public virtual void Perform()
        {
            if (!m_initialized || !m_renderTarget.IsActive) return;
            m_initSg.Nop(m_rootState);
            m_controlSg.Nop(m_rootState);
            Render(m_renderTarget);
            Kernel.NeedProcessing = true;       // a frame: the kernel's next cycle advances its clock
            if (PostRendered != null) PostRendered(this, EventArgs.Empty);
        }

        public virtual void SignalRenderTaskAdded(string name)
        {
        }

        /// <summary>
        /// Gives the task its default init and control scene graphs where none is set.
        /// </summary>
        public virtual void Init()
        {
            if (m_initialized) return;
            if (m_initSg == null) m_initSg = CreateDefaultInitSceneGraph();
            if (m_controlSg == null) m_controlSg = CreateDefaultControlSceneGraph();
            m_initialized = true;
        }

        /// <summary>
        /// Raised after each frame rendered into the render target.
        /// </summary>
        public event EventHandler PostRendered;

        #endregion

        #region Default scene graphs

        /// <summary>
        /// Nothing to do: the task reads its settings from its properties.
        /// </summary>
        public virtual ISg CreateDefaultControlSceneGraph()
        {
            return EmptyLeaf.Singleton;
        }

        public virtual ISg CreateDefaultInitSceneGraph()
        {
            return EmptyLeaf.Singleton;
        }

        #endregion

        #region Rendering

        private void Render(IRenderTarget target)
        {
            m_rootState.RenderTargets.DefaultRenderTarget = target;
            target.BackgroundColor = BackgroundColor;
            var aspect = (double)target.Width / System.Math.Max(1, target.Height);
            if (MainCamera.AspectRatio.Val != aspect) MainCamera.AspectRatio.Val = aspect;
            m_renderer.FillMode = GlobalFillMode;
            m_renderer.CullMode = GlobalCullMode;
            if (OverlayFpsEnabled) m_fps.Perform();

            ILightSource headLight = HeadLightEnabled ? new DirectionalLight(MainViewTrafo.Forward.Val) : (ILightSource)null;
            if (headLight != null) m_rootState.LightSources.Push(headLight);
            m_mainCameraInstance.Child = new Group(m_rendererSg, m_semanticSg, m_overlaySg);
            m_renderer.BeginScene();
            m_mainCameraInstance.Render(m_rootState);
            m_renderer.EndScene();
            if (headLight != null) m_rootState.LightSources.Pop(headLight);
            if (m_renderer.RendererStatisticsEnabled) m_renderer.RendererStatistics.Reset();
        }

        /// <summary>
        /// Moves the main camera back along its view direction until it looks at the centre of the
        /// scene from as far as the scene's bounding box is wide.
        /// </summary>
        public void CenterScene()
        {
            var box = SceneGraphBoundingBox;
            if (box.Min.X > box.Max.X) return;
            MainViewTrafo.Location.Val = box.Center - MainViewTrafo.Forward.Val * (box.Max - box.Min).Length;
        }

        #endregion

        #region Screenshots

        /// <summary>
        /// Renders a frame of the render target's size into an image and saves it as a PNG on the
        /// desktop (under the given name, or a time-stamped one); with upload, also stores it as a
        /// <see cref="Blob"/> at the store server named by the environment variable
        /// JALLADOR_SCREENSHOT_STORE.
        /// </summary>
        public void SaveScreenshotToDesktop(bool upload, string fileName)
        {
            var target = m_renderer.CreateRenderToTextureTarget(m_renderTarget.Width, m_renderTarget.Height);
            target.CopyToImage = true;
            Render(target);
            var path = DesktopFile(fileName ?? "Screenshot " + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss-fff") + ".png");
            using (var image = target.Image) image.Save(path, ImageFormat.Png);
            Report.Line("screenshot saved to {0}", path);
            if (upload) Upload(path);
        }

        /// <summary>
        /// Captures the six cube faces around the main camera in the next kernel cycles and saves
        /// them side by side as a PNG on the desktop; then the camera and target are as before.
        /// </summary>
        public void SavePanoramaToDesktop()
        {
            const int size = 256;
            var target = m_renderTarget;
            var view = MainViewTrafo.Clone();
            var path = DesktopFile("Panorama " + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss-fff") + ".png");
            Kernel.CQ.Enqueue(new CreateCubeMapCmd(m_renderer, MainViewTrafo, size, BackgroundColor,
                t => m_renderTarget = t,
                faces =>
                {
                    using (var strip = new Bitmap(6 * size, size))
                    {
                        using (var g = Graphics.FromImage(strip))
                            for (int i = 0; i < 6; i++) using (faces[i]) g.DrawImage(faces[i], i * size, 0, size, size);
                        strip.Save(path, ImageFormat.Png);
                    }
                    Report.Line("panorama saved to {0}", path);
                },
                () => { m_renderTarget = target; MainViewTrafo.CopyFrom(view); }));
        }

        private static string DesktopFile(string name)
        {
            var desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            Directory.CreateDirectory(desktop);
            return Path.Combine(desktop, name);
        }

        private static void Upload(string path)
        {
            var url = Environment.GetEnvironmentVariable("JALLADOR_SCREENSHOT_STORE");
            if (string.IsNullOrEmpty(url))
            {
                Report.Warn("no screenshot store set: {0} is not uploaded", path);
                return;
            }
            try
            {
                var blob = new Blob(Guid.NewGuid(), File.ReadAllBytes(path), Path.GetFileName(path));
                new RemoteStore(url).Save(blob);
                Report.Line("screenshot stored as blob {0} at {1}", blob.PrimaryKey, url);
            }
            catch (Exception e)
            {
                Report.Warn("screenshot upload to {0} failed: {1}", url, e.Message);
            }
        }

        #endregion
    }
}
