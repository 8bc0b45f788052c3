/*
 * Wraps a RenderApplication with one windowed render form and a single ControllableRenderTask
 * named "Main", and forwards most of the task's scene graphs and settings as properties. The
 * constructor builds the form and the task, flushes the view after each rendered frame, registers
 * the task and initialises the application. It also wires the window's closing behaviour and stops
 * the Kernel on application exit. Init initialises the tasks separately, and the Run methods hand
 * control to the wrapped application.
 */
using System;
using System.Windows.Forms;
using Jallador.SceneGraph;
using Jallador.Runtime;
using Jallador.Base;
using Jallador.SceneGraph.Sg;
using Jallador.Math;

namespace Jallador.Rendering
{
    /// <summary>
    /// The easiest way to use Jallador.dll
    /// Contains all functionality to run a render application possible.
    /// </summary>
    public class SimpleRenderApplication
    {
        IRenderView m_renderView;
        ControllableRenderTask m_renderTask;
        /// <summary>
        /// The field initializer runs before the constructor body, so the application's
        /// EnvironmentMap already exists when the task is created.
        /// </summary>
        RenderApplication m_app = new RenderApplication();

        /// <summary>
        /// Defaults to an 800 by 600 window.
        /// </summary>
        public SimpleRenderApplication(IRenderer renderer, bool exitOnFormClose)
            : this(800, 600, renderer, exitOnFormClose)
        { }

        public SimpleRenderApplication(int width, int height, IRenderer renderer, bool exitOnFormClose)
        {
            {
                // The window gets an empty title and is created without a render target argument.
                m_renderView = renderer.CreateWindowedRenderForm(width, height, String.Empty);
                m_renderTask = new ControllableRenderTask(renderer, m_renderView, m_app.EnvironmentMap, String.Empty, true);

                // Flush the window, otherwise the SwapInterval does not work
                m_renderTask.PostRendered += (a, b) =>
                {
                    m_renderView.Flush();
                };

                // The task is added under "Main" and then told that name, and InitApplication runs
                // only after the task is registered.
                m_app.AddTask("Main", m_renderTask);
                m_renderTask.SignalRenderTaskAdded("Main");

                m_app.InitApplication();

                // Both branches cast the render view to a WinForms Form, so the renderer's
                // windowed render form must be one.
                if (exitOnFormClose)
                {

                    ((Form)m_renderView).FormClosing += (sender, e) =>
                    {
                        Application.Exit();
                    };
                }
                else
                {
                    ((Form)m_renderView).FormClosing += (sender, e) =>
                    {
                        // When the window should not end the program, a user closing it only hides
                        // it. A close caused by Application.Exit proceeds and calls
                        // Application.Exit.
                        if (e.CloseReason != CloseReason.ApplicationExitCall)
                        {
                            e.Cancel = true;
                            ((Form)m_renderView).Hide();
                        }
                        else
                        {
                            Application.Exit();
                        }
                    };
                }


                // to exit the kernel and the hole application...
                Application.ApplicationExit += (sender, e) =>
                {
                    // ApplicationExit is a static event, so every constructed instance adds its
                    // own handler, and any exit stops the Kernel.
                    Kernel.Stop();
                };
            }
        }

        /// <summary>
        /// The cast requires the task's render view to be a WinForms Control; Hide uses the same
        /// cast.
        /// </summary>
        public void Show()
        {
            ((System.Windows.Forms.Control)m_renderTask.RenderView).Show();
        }

        public void Hide()
        {
            ((System.Windows.Forms.Control)m_renderTask.RenderView).Hide();
        }

        public void Init()
        {
            // The constructor only ran InitApplication; the application's tasks, including Main,
            // are initialised here.
            m_app.InitTasks();
        }

        public IRenderView RenderView
        {
            get { return m_renderView; }
        }

        public ISg SemanticSceneGraph
        {
            // This and the following scene-graph, camera and navigation properties read and write
            // straight through to the Main task; nothing is cached in this class.
            get { return m_renderTask.SemanticSceneGraph; }
            set { m_renderTask.SemanticSceneGraph = value; }
        }

        public ISg OverlaySceneGraph
        {
            get { return m_renderTask.OverlaySceneGraph; }
            set { m_renderTask.OverlaySceneGraph = value; }
        }

        public ISg ControlSceneGraph
        {
            get { return m_renderTask.ControlSceneGraph; }
            set { m_renderTask.ControlSceneGraph = value; }
        }

        public ISg InitSceneGraph
        {
            get { return m_renderTask.InitSceneGraph; }
            set { m_renderTask.InitSceneGraph = value; }
        }

        public ISg RendererSceneGraph
        {
            get { return m_renderTask.RendererSceneGraph; }
            set { m_renderTask.RendererSceneGraph = value; }
        }

        public Box3d SceneGraphBoundingBox
        {
            get { return m_renderTask.SceneGraphBoundingBox; }
        }

        public Camera MainCameraInstance
        {
            get { return m_renderTask.MainCameraInstance; }
            set { m_renderTask.MainCameraInstance = value; }
        }

        public ICamera MainCamera
        {
            get { return m_renderTask.MainCamera; }
        }

        public ControllableViewTrafo MainViewTrafo
        {
            get { return m_renderTask.MainViewTrafo; }
        }

        public CameraController CameraController
        {
            get { return m_renderTask.CameraController; }
            set { m_renderTask.CameraController = value; }
        }

        public ControllableRenderTask.Style NavigationStyle
        {
            get { return m_renderTask.NavigationStyle; }
            set { m_renderTask.NavigationStyle = value; }
        }

        public void Run()
        {
            // Each Run variant calls the RenderApplication method of the same name.
            m_app.Run();
        }

        public void Run(Form form)
        {
            m_app.Run(form);
        }

        public void RunWithoutAppStart()
        {
            m_app.RunWithoutAppStart();
        }

        public bool OverlayFpsEnabled
        {
            get { return m_renderTask.OverlayFpsEnabled; }
            set { m_renderTask.OverlayFpsEnabled = value; }
        }

        public bool OverlayPelviBexInfoEnabled
        {
            get { return m_renderTask.OverlayPelviBexInfoEnabled; }
            set { m_renderTask.OverlayPelviBexInfoEnabled = value; }
        }

        public void SaveScreenshotToDesktop()
        {
            // Delegates to the task with the fixed arguments true and null.
            m_renderTask.SaveScreenshotToDesktop(true, null);
        }

        public void CenterScene()
        {
            m_renderTask.CenterScene();
        }

        /// <summary>
        /// Attaches WinForm events (MouseEvents, KeyEvents, ...) to our event queue
        /// </summary>
        public void AttachWinFormEvents()
        {
            // The view's RenderControl, not the view itself, is attached, and the cast requires
            // that control to be a WinForms Control.
            var winForm = (System.Windows.Forms.Control)m_renderTask.RenderView.RenderControl;
            winForm.AttachToKernelEQ();
        }

        /// <summary>
        /// This setter and the other display-setting setters below write straight to the task; this
        /// class does no change tracking of its own.
        /// </summary>
        public CullMode GlobalCullMode
        {
            get
            {
                return m_renderTask.GlobalCullMode;
            }
            set
            {
                m_renderTask.GlobalCullMode = value;
            }
        }

        public FillMode GlobalFillMode
        {
            get
            {
                return m_renderTask.GlobalFillMode;
            }
            set
            {
                m_renderTask.GlobalFillMode = value;
            }
        }

        public bool ShowGlobalBoundingBox
        {
            get
            {
                return m_renderTask.ShowGlobalBoundingBox;
            }
            set
            {
                m_renderTask.ShowGlobalBoundingBox = value;
            }
        }

        public bool ShowGlobalAxes
        {
            get
            {
                return m_renderTask.ShowGlobalAxes;
            }
            set
            {
                m_renderTask.ShowGlobalAxes = value;
            }
        }

        /// <summary>
        /// Attaches a headlight to the camera
        /// </summary>
        public bool HeadLightEnabled
        {
            get
            {
                return m_renderTask.HeadLightEnabled;
            }
            set
            {
                m_renderTask.HeadLightEnabled = value;
            }
        }

        public C4f BackgroundColor
        {
            get
            {
                return m_renderTask.BackgroundColor;
            }
            set
            {
                m_renderTask.BackgroundColor = value;
            }
        }

        public IRenderTarget RenderTarget
        {
            get
            {
                return m_renderTask.RenderTarget;
            }
            set
            {
                m_renderTask.RenderTarget = value;
            }
        }

        /// <summary>
        /// Because we do not want so specify the type we identify globaly here again
        /// </summary>
        public IRenderer Renderer
        {
            get
            {
                return m_renderTask.Renderer;
            }
        }

        /// <summary>
        /// Exposes the whole task for settings this class does not forward.
        /// </summary>
        public ControllableRenderTask RenderTask
        {
            get
            {
                return m_renderTask;
            }
        }

        public TraversalState RootState
        {
            get { return m_renderTask.RootState; }
        }

        public RuleMap RuleMap
        {
            get { return m_renderTask.RuleMap; }
        }

        public Jallador.Algodat.EnvironmentMap EnvironmentMap
        {
            get { return m_renderTask.EnvironmentMap; }
        }

        /// <summary>
        /// The wrapped application, whose environment map was given to the Main task at
        /// construction.
        /// </summary>
        public RenderApplication RenderApplication
        {
            get { return m_app; }
        }
    }
}
