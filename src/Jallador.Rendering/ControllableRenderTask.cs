/*
 * Wraps a render task with interactive camera navigation and keyboard debug shortcuts. The
 * constructor decides between WinForms and console mode by whether the view's render control is a
 * WinForms Control, and attaches a fresh StateSet to the root state. Init creates a default
 * CameraController only when none was supplied, the view is WinForms and the flag allows it. Each
 * Perform runs the controller's standard actions before base rendering, then resets the
 * accumulated state of every local state. The default controller adds mouse actions and key
 * triggers for moving the view, wheel-driven damped motion through BackAndForthVelocity, help
 * output, screenshots, fill and cull mode cycling, and statistics reports.
 */
using Jallador.Math;
using Jallador.SceneGraph;
using Jallador.Runtime;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Jallador.Algodat;
using System.Threading.Tasks;
using Jallador.Control;
using Jallador.Base;
using Keys = System.Windows.Forms.Keys;

namespace Jallador.Rendering
{
    public class ControllableRenderTask : RenderTask
    {
        #region Velocity

        /// <summary>
        /// This clas provides a simple damped back and forth flying motion, e.g. for scrolling with mouse.
        /// </summary>
        public class BackAndForthVelocity
        {
            /// <summary>
            /// Set from outside, 0 == no movement
            /// </summary>
            public double Velocity = 0;

            /// <param name="camera">Must be IPerspectiveCamera or IOrthoCamera</param>
            /// <param name="viewTrafo">can be null if camera is IOrthoCamera</param>
            public void Step(ICamera camera, ControllableViewTrafo viewTrafo)
            {
                // Passes a lower bound of 0 and an upper bound of double.MaxValue, so an ortho
                // width can only be clamped at zero.
                Step(camera, viewTrafo, 0, double.MaxValue);
            }

            /// <param name="camera">Must be IPerspectiveCamera or IOrthoCamera</param>
            /// <param name="viewTrafo">can be null if camera is IOrthoCamera</param>
            /// <param name="minOrthoWidth">Velocity damping is only affected for ortho cameras</param>
            /// <param name="maxOrthoWidth">Velocity damping is only affected for ortho cameras</param>
            public void Step(ICamera camera, ControllableViewTrafo viewTrafo, double minOrthoWidth, double maxOrthoWidth)
            {
                // Uses the global frame delta, so motion per frame scales with frame time.
                Step(camera, viewTrafo, minOrthoWidth, maxOrthoWidth, WorldTime.dT);
            }

            /// <param name="camera">Must be IPerspectiveCamera or IOrthoCamera</param>
            /// <param name="viewTrafo">can be null if camera is IOrthoCamera</param>
            /// <param name="minOrthoWidth">Velocity damping is only affected for ortho cameras</param>
            /// <param name="maxOrthoWidth">Velocity damping is only affected for ortho cameras</param>
            /// <param name="dT">time</param>
            public void Step(ICamera camera, ControllableViewTrafo viewTrafo, double minOrthoWidth, double maxOrthoWidth, double dT)
            {
                // Checks the concrete OrthoCamera type. A non-ortho camera with no view trafo
                // returns here before the damping step, so Velocity keeps its value until a later
                // call.
                if (viewTrafo == null && !(camera is OrthoCamera)) return;

                var orthoCam = camera as OrthoCamera;
                if (orthoCam == null)
                {
                    // Moves along the forward vector, scaled component-wise by Filter. With
                    // Velocity 2 and dT 0.5, the location moves one forward length, filtered.
                    viewTrafo.Location.Val += viewTrafo.Forward.Val * Filter * Velocity * dT;
                }
                else
                {
                    var width = orthoCam.Width.Val;
                    // The change is relative to the last accepted width, so zooming is
                    // proportional. Width 10, Velocity 1 and dT 0.1 give 10 * 1 * -0.1 * 0.1 =
                    // -0.1, so the new width is 9.9. Positive Velocity narrows the view.
                    width += m_lastWidth * Velocity * -0.1 * dT;
                    // When clamped, Velocity is zeroed so the motion stops at the limit, and
                    // m_lastWidth keeps its previous value.
                    if (width < minOrthoWidth)
                    {
                        orthoCam.Width.Val = minOrthoWidth;
                        Velocity = 0;
                    }
                    else if (width > maxOrthoWidth)
                    {
                        orthoCam.Width.Val = maxOrthoWidth;
                        Velocity = 0;
                    }
                    else
                    {
                        orthoCam.Width.Val = width;
                        m_lastWidth = width;
                    }
                }

                // Damping is exponential in time, which keeps it independent of frame rate. With
                // Damping 0.05, one second leaves 5% of the velocity, and dT 0.5 leaves about 22%.
                Velocity *= Fun.Pow(Damping, dT);
            }

            /// <summary>
            /// Holds 1 until the first unclamped ortho step, so the first zoom scales by 1 rather
            /// than by the camera's real width.
            /// </summary>
            private double m_lastWidth = 1;
            public double Damping = 0.05;
            public V3d Filter = V3d.III;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a ControllableRenderTask with an optional CameraController.
        /// If you specify a CameraController, it will not use the default one...
        /// </summary>
        public ControllableRenderTask(IRenderer renderer, IRenderView renderView, EnvironmentMap parent, string sharedInstanceCacheName, CameraController cameraController)
            : base(renderer, renderView.RenderTarget, parent, sharedInstanceCacheName)
        {
            m_renderView = renderView;
            // A null result means the render control is not a WinForms Control. That turns off
            // default controller creation in Init.
            m_control = renderView.RenderControl as System.Windows.Forms.Control;
            if (m_control == null)
            {
                // Console mode!
                m_isWinForms = false;
            }
            else
            {
                // WinForms mode
                m_isWinForms = true;
            }
            // These states are reset after every active Perform, so their accumulation lasts one
            // frame.
            m_states = new StateSet();

            m_cc = cameraController;

            // Attaching the set to the root state makes it the set that Perform iterates after
            // rendering.
            RootState.StateSet = m_states;
        }

        /// <summary>
        /// Chains with a null controller, so whether a default controller exists is decided later
        /// in Init by the flag.
        /// </summary>
        public ControllableRenderTask(IRenderer renderer, IRenderView renderView, EnvironmentMap parent, string sharedInstanceCacheName, bool createDefaultCameraController)
            : this(renderer, renderView, parent, sharedInstanceCacheName, null)
        {
            // Assigned after the chained constructor has run. Init reads it, so it must be set
            // before Init is called.
            m_createDefaultCameraController = createDefaultCameraController;
        }

        #endregion

        #region Events

        public static class Events
        {
            /// <summary>
            /// Event description named "PickRay" that carries a Ray3d.
            /// </summary>
            public static EventDescription<Ray3d> PickRay = new EventDescription<Ray3d>("PickRay");
        }

        #endregion

        #region Properties

        /// <summary>
        /// Defaults to true, so the five-argument constructor given a null controller still gets a
        /// default one in WinForms mode.
        /// </summary>
        private bool m_createDefaultCameraController = true;

        private IRenderView m_renderView;
        public IRenderView RenderView => m_renderView;

        private CameraController m_cc;

        private System.Windows.Forms.Control m_control;

        private StateSet m_states;

        private bool m_isWinForms;
        public bool IsWinFormsView => m_isWinForms;

        private Style m_navigationStyle = Style.Fly;

        private BackAndForthVelocity m_backAndForthVelocity = new BackAndForthVelocity();

        public bool m_hiddenFeatures = false;

        /// <summary>
        /// Zero until CreateDefaultCameraController sets it to 0.02. Each call to that method
        /// overwrites any value set earlier.
        /// </summary>
        private double m_wheelSensitivity;
        public double WheelSensitivity
        {
            get { return m_wheelSensitivity; }
            set { m_wheelSensitivity = value; }
        }

        /// <summary>
        /// Distance per second of a held W, S, A or D key, before the controller sensitivity is
        /// applied.
        /// </summary>
        private double m_translateSensitivity = 25;
        public double TranslateSensitivity
        {
            get { return m_translateSensitivity; }
            set { m_translateSensitivity = value; }
        }

        private double m_rotateSensitivity = Constant.PiHalf;
        public double RotateSensitivity
        {
            get { return m_rotateSensitivity; }
            set { m_rotateSensitivity = value; }
        }

        /// <summary>
        /// Forwards to the shared velocity object, so external code can start or stop the
        /// wheel-style flight.
        /// </summary>
        public double Velocity
        {
            get { return m_backAndForthVelocity.Velocity; }
            set { m_backAndForthVelocity.Velocity = value; }
        }

        public BackAndForthVelocity BackAndForthVelocityControl
        {
            get { return m_backAndForthVelocity; }
        }
        #endregion

        public override void Perform()
        {
            // The controller runs only while the target is active, and before rendering, so camera
            // changes show in the same frame.
            if (m_cc != null && RenderTarget.IsActive)
            {
                m_cc.PerformStandardActions();
            }
            base.Perform();
            // Resets the per-frame accumulated state after base rendering, and only for an active
            // target, so inactive targets keep their accumulation.
            if(m_states!=null && RenderTarget.IsActive)
            {
                foreach (var state in m_states.Local.Items)
                    state.ResetAccumulatedState();
            }
        }

        public override void SignalRenderTaskAdded(string name)
        {
            // Guards against repeated notification, so the base handler runs only once per task.
            if (m_taskAdded) return;

            base.SignalRenderTaskAdded(name);

            m_taskAdded = true;
        }

        public override void Init()
        {
            // Init can be called more than once. The default controller is created after base
            // initialization and only on the first call.
            if (m_initialized) return;
            base.Init();

            if (m_cc == null && m_isWinForms && m_createDefaultCameraController)
            {
                m_cc = CreateDefaultCameraController();
            }

            m_initialized = true;
        }

        #region Default Scene Graph Methods

        public override ISg CreateDefaultControlSceneGraph()
        {
            // Cached, so the base graph is built once and every caller shares the same group.
            if (m_defaultControlSg != null)
            {
                return m_defaultControlSg;
            }
            else
            {
                // Adds key toggles that flip the named environment flags for fps overlay, info
                // overlay, headlight and double sided lighting.
                m_defaultControlSg = new Group(
                    base.CreateDefaultControlSceneGraph(),
                    new SceneGraph.UI.KeyTriggeredBoolEnv() { TriggerKey = System.Windows.Forms.Keys.F, TriggerName = "OverlayFpsEnabled", HelpText = "<F> toggle fps overlay" },
                    new SceneGraph.UI.KeyTriggeredBoolEnv() { TriggerKey = System.Windows.Forms.Keys.I, TriggerName = "OverlayPelviBexInfoEnabled", HelpText = "<I> toggles info overlay" },
                    new SceneGraph.UI.KeyTriggeredBoolEnv() { TriggerKey = System.Windows.Forms.Keys.L, TriggerName = "HeadLightEnabled", HelpText = "<L> toggles headlight" },
                    new SceneGraph.UI.KeyTriggeredBoolEnv() { TriggerKey = System.Windows.Forms.Keys.D0, TriggerName = "DoubleSidedLightingEnabled", HelpText = "<0> toggles double sided lighting" }
                    );

                return m_defaultControlSg;
            }
        }

        public override ISg CreateDefaultInitSceneGraph()
        {
            // Cached like the control graph, so the base init graph is created only once.
            if (m_defaultInitSg != null)
            {
                return m_defaultInitSg;
            }
            else
            {
                // Binds the default mouse and keyboard controllers alongside the base init graph.
                m_defaultInitSg = new Group(
                    base.CreateDefaultInitSceneGraph(),
                    new SceneGraph.UI.LocalControllerBinding() { Target = "DefaultMouse" },
                    new SceneGraph.UI.LocalControllerBinding() { Target = "DefaultKeyboard" }
                    );

                return m_defaultInitSg;
            }
        }

        #endregion

        public CameraController CameraController
        {
            get { return m_cc; }
            set
            {
                // Disposes the previous controller before replacing it, so the task owns whatever
                // is assigned here.
                if (m_cc!=null) m_cc.Dispose();
                m_cc = value;
            }
        }

        public CameraController CreateDefaultCameraController()
        {
            // Both lookups go by the fixed names "MainCamera" and "MainViewTrafo" in the
            // environment map.
            var cam = EnvironmentMap.Get<ICamera>("MainCamera");
            var viewTrafo = EnvironmentMap.Get<ControllableViewTrafo>("MainViewTrafo");
            return CreateDefaultCameraController(cam, viewTrafo);
        }

        public CameraController CreateDefaultCameraController(ICamera camera, ControllableViewTrafo viewTrafo)
        {
            // In console mode m_control is null and is passed on as it is.
            CameraController cc = new CameraController(camera, viewTrafo, m_control);
            // Resets the style to Fly to match the orientation action added to the left button
            // below.
            m_navigationStyle = ControllableRenderTask.Style.Fly;

            // Left drag orients, middle drag pans and right drag moves back and forth.
            cc.LeftActions.Add(new ControllerActionOrientation(-10, -10, 0.9f));
            cc.MiddleActions.Add(new ControllerActionPan(25, 25));
            cc.RightActions.Add(new ControllerActionBackAndForth(25));

            // W fires only without Alt or Control, so Alt-W toggles wireframe without also moving.
            // At 25 units per second, dT 0.02 and sensitivity 1, one frame moves 0.5 along
            // forward.
            cc.AddTrigger(new Trigger("<W> moves forward",
                state => !state.IsKeyPressed(Keys.Alt) && !state.IsKeyPressed(Keys.Control) && state.IsKeyPressed(Keys.W),
                state =>
                {
                    state.ControllableViewTrafo.Location.Val +=
                        state.ControllableViewTrafo.Forward.Val *
                        m_translateSensitivity *
                        WorldTime.dT *
                        state.Sensitivity;
                }));

            // Mirrors W, subtracting the forward step.
            cc.AddTrigger(new Trigger("<S> moves backwards",
                state => !state.IsKeyPressed(Keys.Alt) && !state.IsKeyPressed(Keys.Control) && state.IsKeyPressed(Keys.S),
                state =>
                {
                    state.ControllableViewTrafo.Location.Val -=
                        state.ControllableViewTrafo.Forward.Val *
                        m_translateSensitivity *
                        WorldTime.dT *
                        state.Sensitivity;
                }));

            // Strafes along the view trafo's Right vector, using the same scaling as W.
            cc.AddTrigger(new Trigger("<D> moves right (strafe)",
                state => !state.IsKeyPressed(Keys.Alt) && !state.IsKeyPressed(Keys.Control) && state.IsKeyPressed(Keys.D),
                state =>
                {
                    state.ControllableViewTrafo.Location.Val +=
                        state.ControllableViewTrafo.Right.Val *
                        m_translateSensitivity *
                        WorldTime.dT *
                        state.Sensitivity;
                }));
            // Mirrors D, subtracting the right step.
            cc.AddTrigger(new Trigger("<A> moves left (strafe)",
                state => !state.IsKeyPressed(Keys.Alt) && !state.IsKeyPressed(Keys.Control) && state.IsKeyPressed(Keys.A),
                state =>
                {
                    state.ControllableViewTrafo.Location.Val -=
                        state.ControllableViewTrafo.Right.Val *
                        m_translateSensitivity *
                        WorldTime.dT *
                        state.Sensitivity;
                }));

            cc.AddTrigger(new Trigger("<PageUp> increases controller sensitivity",
                state => state.IsKeyPressed(Keys.PageUp),
                state =>
                {
                    // Clearing the key consumes the press, so holding PageUp changes sensitivity
                    // once rather than every frame.
                    state.ClearKey(Keys.PageUp);
                    state.ChangeLog2ofSensitivity(0.5);
                }));
            cc.AddTrigger(new Trigger("<PageDown> decreases controller sensitivity",
                state => state.IsKeyPressed(Keys.PageDown),
                state =>
                {
                    // Consumed like PageUp, with the opposite sign.
                    state.ClearKey(Keys.PageDown);
                    state.ChangeLog2ofSensitivity(-0.5);
                }));

            // Set here so the default controller always starts at this wheel sensitivity.
            m_wheelSensitivity = 0.02;
            // A null help message keeps this trigger out of the help list. Its condition is always
            // true, so it runs on every controller update.
            cc.AddTrigger(new Trigger(null,
                state => true,
                state =>
                {
                    // Each wheel click adds to the velocity. Three clicks at sensitivity 1 add 3 *
                    // 0.02 = 0.06.
                    m_backAndForthVelocity.Velocity += state.WheelClicks * m_wheelSensitivity * state.Sensitivity;
                    m_backAndForthVelocity.Step(state.Camera, state.ControllableViewTrafo);

                    // Exponential damping never reaches zero, so velocity below 0.02 times the
                    // sensitivity is snapped to 0 to end the drift.
                    if (Fun.Abs(m_backAndForthVelocity.Velocity) < 0.02 * state.Sensitivity)
                    {
                        m_backAndForthVelocity.Velocity = 0;
                    }
                    // Clicks are consumed so the next update does not add them again.
                    state.WheelClicks = 0;
                }));


            cc.AddTrigger(new Trigger("<H> help",
                state => !state.IsKeyPressed(Keys.Alt) && state.IsKeyPressed(Keys.H),
                state =>
                {
                    // Consumed so the help prints once per press.
                    state.ClearKey(Keys.H);
                    Report.Line();
                    Report.Begin("Help");

                    // Keeps the triggers that have a help text, sorts them by text and splits each
                    // at the last '>'. For "<Alt>-<F12> saves screenshot to desktop", the split
                    // gives "<Alt>-<F12>" and "saves screenshot to desktop". A text without '>'
                    // gives an empty shortcut. The list reads the current CameraController, so
                    // triggers added later are included.
                    var helpPairs =
                        from trigger in this.CameraController.Triggers
                        let a = new { trigger = trigger, msg = trigger.HelpMessage }
                        where a.msg != null
                        orderby a.msg
                        let b = new { a, separatorPos = a.msg.LastIndexOf('>') + 1 }
                        select new { Shortcut = b.a.msg.Substring(0, b.separatorPos), Message = b.a.msg.Substring(b.separatorPos).Trim() };


                    // The shortcut is left-aligned in a 16-character column.
                    foreach (var a in helpPairs)
                        Report.Line("{0,-16} {1}", a.Shortcut, a.Message);

                    Report.End();
                    Report.Line();
                }));

            // F12 without Alt passes true, and Alt-F12 below passes false. The Alt check keeps the
            // two mutually exclusive.
            cc.AddTrigger(new Trigger("<F12> saves screenshot to desktop and uploads image to server",
                state => !state.IsKeyPressed(Keys.Alt) && state.IsKeyPressed(Keys.F12),
                state =>
                {
                    state.ClearKey(Keys.F12);
                    this.SaveScreenshotToDesktop(true, null);
                }));

            cc.AddTrigger(new Trigger("<Alt>-<F12> saves screenshot to desktop",
                state => state.IsKeyPressed(Keys.Alt) && state.IsKeyPressed(Keys.F12),
                state =>
                {
                    state.ClearKey(Keys.F12);
                    this.SaveScreenshotToDesktop(false, null);
                }));

            // Consumed so one press saves one panorama.
            cc.AddTrigger(new Trigger("<F11> saves panorama to desktop",
                state => !state.IsKeyPressed(Keys.Alt) && state.IsKeyPressed(Keys.F11),
                state =>
                {
                    state.ClearKey(Keys.F11);
                    this.SavePanoramaToDesktop();
                }));

            // Cycles Fill, then Line, then Point, then back to Fill. Any other mode is reset to
            // Fill.
            cc.AddTrigger(new Trigger("<Alt>-<W> toggles wireframe, points, solid",
                state => state.IsKeyPressed(Keys.Alt) && state.IsKeyPressed(Keys.W),
                state =>
                {
                    state.ClearKey(Keys.W);
                    switch (GlobalFillMode)
                    {
                        case FillMode.Fill:
                            GlobalFillMode = FillMode.Line;
                            break;
                        case FillMode.Line:
                            GlobalFillMode = FillMode.Point;
                            break;
                        case FillMode.Point:
                            GlobalFillMode = FillMode.Fill;
                            break;
                        default:
                            GlobalFillMode = FillMode.Fill;
                            break;
                    }
                }));

            // Cycles None, Clockwise and CounterClockwise. Any other value is left unchanged.
            cc.AddTrigger(new Trigger("<Alt>-<O> toggles cull mode (winding order)",
                state => state.IsKeyPressed(Keys.Alt) && state.IsKeyPressed(Keys.O),
                state =>
                {
                    state.ClearKey(Keys.O);
                    switch (GlobalCullMode)
                    {
                        case CullMode.None:
                            GlobalCullMode = CullMode.Clockwise;
                            break;

                        case CullMode.Clockwise:
                            GlobalCullMode = CullMode.CounterClockwise;
                            break;

                        case CullMode.CounterClockwise:
                            GlobalCullMode = CullMode.None;
                            break;

                        default:
                            break;
                    }
                }));

            cc.AddTrigger(new Trigger("<Alt>-<S> reports scene graph statistics",
                state => state.IsKeyPressed(Keys.Alt) && state.IsKeyPressed(Keys.S),
                state =>
                {
                    // Alt is cleared together with S.
                    state.ClearKey(Keys.Alt);
                    state.ClearKey(Keys.S);
                    Report.BeginTimed("scene graph stats");
                    // Flattens the semantic scene graph depth-first and reports node counts per
                    // concrete type.
                    this.ReportObjectsByType<INode>("semantic scene graph:", ((INode)SemanticSceneGraph).DepthFirst().ToArray());
                    Report.End();
                }));

            cc.AddTrigger(new Trigger("<Alt>-<R> reports renderer statistics",
                state => state.IsKeyPressed(Keys.Alt) && state.IsKeyPressed(Keys.R),
                state =>
                {
                    state.ClearKey(Keys.Alt);
                    state.ClearKey(Keys.R);
                    // Alt is also cleared, as in the statistics trigger above.
                    Report.Line(this.Renderer.RendererMemoryStatistics);
                }));

            return cc;
        }


        /// <summary>
        /// FLY: Movement is relative to current camera view
        /// Explore: Movement is relative to World Coordinates
        /// </summary>
        public ControllableRenderTask.Style NavigationStyle
        {
            get { return m_navigationStyle; }
            set
            {
                // Without a controller the value is ignored and the style stays as it was. Setting
                // the current style does nothing.
                if (m_cc == null) return;
                if (value == this.m_navigationStyle) return;
                this.m_navigationStyle = value;


                switch (this.m_navigationStyle)
                {
                    case ControllableRenderTask.Style.Explore:
                        // Marks the global bounding box stale before the query, so the rolling
                        // ball centers on the current scene.
                        this.m_globalBoundingBoxAttr.UpdateRequired();
                        var gbb = this.SemanticSceneGraph.GetBoundingBox3d(this.RootState);
                        this.m_cc.LeftActions.Clear();
                        // Explore replaces the left-button orientation action with a rolling ball
                        // around the scene's bounding box center.
                        this.m_cc.LeftActions.Add(new ControllerActionRollingBall(gbb.Center, 2));
                        break;

                    case ControllableRenderTask.Style.Fly:
                        this.m_cc.LeftActions.Clear();
                        // Fly restores the same orientation action that the default controller
                        // uses.
                        this.m_cc.LeftActions.Add(new ControllerActionOrientation(-10, -10, 0.9f));
                        break;
                }
            }
        }
        
        public enum Style
        {
            Fly,
            Explore
        }

        #region Debugging

        /// <summary>
        /// Groups items by runtime type, orders groups by count descending and then by type name,
        /// and ends with the overall total. An empty sequence reports only a total of 0.
        /// </summary>
        public void ReportObjectsByType<T>(string title, IEnumerable<T> items)
        {
            Report.Begin(title);
            var groups = items
                .GroupBy(item => item.GetType())
                .OrderByDescending(g => g.Count())
                .ThenBy(g => g.Key.Name);
            int total = 0;
            foreach (var g in groups)
            {
                var n = g.Count();
                total += n;
                // The count is right-aligned in 9 columns, followed by the type name in plural
                // form for that count.
                Report.Line("{0,9} {1}", n, g.Key.Name.Plural(n));
            }
            Report.Line("{0,9} in total", total);
            Report.End();
        }

        public void AddResourceManagerTriggers(string path)
        {
            // Creates a default controller if none exists, without the WinForms check that Init
            // applies.
            if (m_cc == null)
            {
                m_cc = CreateDefaultCameraController();
            }

            // DEBUG-TRIGGERS
            m_cc.AddTrigger(new Trigger("<T> prints TextureCache statistics",
                state => state.IsKeyPressed(Keys.T),
                state =>
                {
                    // The triggers added here check their key without any modifier test, so they
                    // fire whether or not Alt or Control is held.
                    Report.Line(m_resourceManager.TextureCache.Statistics);
                    state.ClearKey(Keys.T);
                }));

            // Print IndexBufferCache statistics.
            m_cc.AddTrigger(new Trigger("<I> prints IndexBuffer statistics",
                state => state.IsKeyPressed(Keys.I),
                state =>
                {
                    Report.Line(m_resourceManager.IndexBufferCache.Statistics);
                    state.ClearKey(Keys.I);
                }));

            // Print VertexBufferCache statistics.
            m_cc.AddTrigger(new Trigger("<V> prints TextureCache statistics",
                state => state.IsKeyPressed(Keys.V),
                state =>
                {
                    // Prints the vertex buffer cache statistics, then consumes V.
                    Report.Line(m_resourceManager.VertexBufferCache.Statistics);                    
                    state.ClearKey(Keys.V);
                }));

            // Cleanup resource manager.
            m_cc.AddTrigger(new Trigger("<C> Triggers ResourceCache to Cleanup.",
                state => state.IsKeyPressed(Keys.C),
                state =>
                {
                    // Only the texture cache is collected.
                    m_resourceManager.TextureCache.Collect();
                    state.ClearKey(Keys.C);
                }));

            // Dump textures to disk and cleanup.
            m_cc.AddTrigger(new Trigger("<G> Triggers ResourceCache to dump textures to disk.",
                state => state.IsKeyPressed(Keys.G),
                state =>
                {
                    state.ClearKey(Keys.G);
                    // Runs on a background task so dumping textures does not block the render
                    // loop. Memory is reported in MiB through the right shift by 20.
                    Task.Factory.StartNew(() =>
                    {
                        Report.Line("Memory used before collection: {0}", GC.GetTotalMemory(false) >> 20);
                        m_resourceManager.DumpAllTexturesToDisk();
                        // Collects, waits for finalizers and collects again, so objects released
                        // by finalizers are reclaimed before the second reading.
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                        GC.Collect();
                        Report.Line("Memory used after collection: {0}", GC.GetTotalMemory(false) >> 20);
                    });
                }));

            // Write cache statistics to file.
            m_cc.AddTrigger(new Trigger("<F1> Prints statistics to file.",
                state => state.IsKeyPressed(Keys.F1),                
                state =>
                {
                    // Written into the directory given to AddResourceManagerTriggers.
                    var outfile = Path.Combine(path, "cacheStatistics.txt");
                    m_resourceManager.StatisticsToFile(outfile);
                    state.ClearKey(Keys.F1);
                }));

            // Write cache configuration to file.
            m_cc.AddTrigger(new Trigger("<F2> Write cache configuration to file.",
                state => state.IsKeyPressed(Keys.F2),
                state =>
                {
                    // Uses the same directory as F1, with its own file name.
                    var outfile = Path.Combine(path, "cacheConfiguration.txt");
                    m_resourceManager.ProfileToFile(outfile);
                    state.ClearKey(Keys.F2);
                }));
        }

        #endregion

    }
}
