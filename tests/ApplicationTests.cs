using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using Jallador.Base;
using Jallador.Control;
using Jallador.Math;
using Jallador.Rendering;
using Jallador.Rendering.StandIn;
using Jallador.Runtime;
using Jallador.SceneGraph;
using Jallador.SceneGraph.UI;
using Jallador.Store;
using Xunit;

namespace Jallador.Tests
{
    using Keys = System.Windows.Forms.Keys;

    /// <summary>A node with a bounding box.</summary>
    public class Cube : AbstractLeaf, IBoundingBox3d
    {
        /// <summary>
        /// The box has size (2, 4, 6) around the centre (2, 3, 4); its diagonal, sqrt(4 + 16 + 36)
        /// = sqrt(56), is the distance at which the simple viewer test expects the camera to sit
        /// from that centre.
        /// </summary>
        public Box3d BoundingBox3d { get { return new Box3d { Min = new V3d(1, 1, 1), Max = new V3d(3, 5, 7) }; } }
    }

    /// <summary>A task that counts what its application asks of it.</summary>
    class CountingTask : RenderApplication.ITask
    {
        public int Performed, Added, Initialised;
        public TraversalState RootState { get; } = new TraversalState();
        public void Perform() { Performed++; }
        public void SignalRenderTaskAdded(string name) { Added++; }
        public void Init() { Initialised++; }
    }

    /// <summary>A user's form with a render control.</summary>
    class ViewerForm : Form
    {
        /// <summary>
        /// The A3 test expects its control binding to find this view through the form registered as
        /// "Viewer" and the property name "View".
        /// </summary>
        public IRenderView View { get; } = new StandInRenderForm(40, 30, "control");
    }

    public class ApplicationTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test writes into a fresh, uniquely
        /// named directory.
        /// </summary>
        private string m_desktop = Path.Combine(Path.GetTempPath(), "jallador-desktop-" + Guid.NewGuid().ToString("N"));

        public ApplicationTests()
        {
            // Set before the test creates any application, so files saved by hot keys go to the
            // per-test directory that Desktop reads.
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", m_desktop);
        }

        public void Dispose()
        {
            // The directory is deleted recursively, which also removes the disk store that the hot
            // key test creates under it.
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", null);
            if (Directory.Exists(m_desktop)) Directory.Delete(m_desktop, true);
        }

        private string[] Desktop(string prefix)
        {
            // The directory may not exist until the first file is saved, so polling steps get an
            // empty array instead of an exception.
            return Directory.Exists(m_desktop) ? Directory.GetFiles(m_desktop, prefix + "*.png") : new string[0];
        }

        /// <summary>
        /// Runs the application through run() until each step in turn has returned true (a step is
        /// tried once a kernel cycle, at most 300 cycles in all), then ends the message loop.
        /// </summary>
        static void Run(Action run, params Func<bool>[] steps)
        {
            RunUntil(run, Application.Exit, steps);
        }

        /// <summary>Runs the viewer as above; closing its window ends it.</summary>
        static void Run(SimpleRenderApplication app, params Func<bool>[] steps)
        {
            RunUntil(app.Run, ((Form)app.RenderView).Close, steps);
        }

        static void RunUntil(Action run, Action exit, Func<bool>[] steps)
        {
            // step indexes the first step not yet satisfied, and cycles counts kernel cycles spent
            // waiting.
            int step = 0, cycles = 0;
            // Declared as null first and assigned afterwards, so the lambda can enqueue itself.
            Action<CommandQueue> next = null;
            next = q =>
            {
                while (step < steps.Length && steps[step]()) step++;
                // Every step that returns true is passed in the same cycle, so a Do step and the
                // check after it can both finish at once, while a false step is tried again next
                // cycle. The loop ends when all steps are done or on the 301st waiting cycle;
                // otherwise the command puts itself back on the queue it was given.
                if (step == steps.Length || ++cycles > 300) exit(); else q.Enqueue(next);
            };
            Kernel.CQ.Enqueue(next);
            run();
            // The kernel is static and shared by all tests, so it is stopped and its processing
            // flag is cleared. This leaves no running cycle or pending render request for the next
            // test. The assert then names the first step that never held.
            Kernel.Stop();
            Kernel.NeedProcessing = false;
            Assert.True(step == steps.Length, "step " + step + " not reached");
        }

        /// <summary>A key goes down on the control (as the key message would raise it).</summary>
        static Func<bool> Press(object control, Keys keyData)
        {
            return () =>
            {
                // OnKeyDown is protected on Control, so it is invoked by reflection; this raises
                // the control's KeyDown handlers without focus or a window message.
                typeof(System.Windows.Forms.Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(control, new object[] { new KeyEventArgs(keyData) });
                return true;
            };
        }

        static Func<bool> Do(Action action)
        {
            return () => { action(); return true; };
        }

        static int FreePort()
        {
            // Binding to port 0 lets the operating system choose a free loopback port, which is
            // read back and released so the disk store server can take it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        #region A3 Declarative bindings

        [Fact]
        public void InitSceneGraphBindingsCreateTheRendererAWindowAndATask()
        {
            var app = new RenderApplication();
            var viewer = new ViewerForm();
            // Registered before InitApplication so that the control binding can find this form by
            // name.
            app.EnvironmentMap["Viewer"] = viewer;
            // The init graph names a renderer type with statistics on, a resource manager, a new
            // window "A3" with title and client size, and an existing control on the registered
            // form. CreateRenderTask = false is why "A3" is expected to be the only available
            // render task.
            app.InitSceneGraph = new Group(
                new RendererBinding { Type = typeof(StandInRenderer), RendererStatisticsEnabled = true },
                new ResourceManagerBinding(),
                new RenderUI.RenderFormBinding { Name = "A3", Title = "Bound window", Width = 200, Height = 100 },
                new RenderUI.RenderControlBinding { FormName = "Viewer", ControlName = "View", CreateRenderTask = false });
            app.InitApplication();
            // The task is counted through its PostRendered event, so the run proves frames were
            // actually rendered into the bound window.
            var task = app.GetControllableRenderTask("A3");
            int frames = 0;
            task.PostRendered += (s, e) => frames++;

            Run(app.Run, () => frames >= 3);

            Assert.True(app.Renderer is StandInRenderer && app.Renderer.RendererStatisticsEnabled);
            var window = (Form)app.GetRenderForm("A3");
            Assert.Same(window, task.RenderView);
            Assert.Equal("Bound window", window.Text);
            Assert.Equal(new Size(200, 100), window.ClientSize);
            Assert.Same(viewer.View, app.EnvironmentMap.GetRenderControl("Viewer", "View"));
            // Each task's properties are expected in the environment map under
            // "RenderTaskProperties." followed by the task name.
            Assert.Same(task.RenderTaskProperties, app.EnvironmentMap["RenderTaskProperties.A3"]);
            Assert.Equal(new[] { "A3" }, app.EnvironmentMap.Get<ListSelection<string>>(RenderApplication.Property.AvailableRenderTasks).Items);
        }

        #endregion

        #region A4 Simple viewer

        [Fact]
        public void SimpleRenderApplicationRendersFramesThroughTheKernelAndPassesItsSettingsOn()
        {
            var renderer = new StandInRenderer(null);
            var app = new SimpleRenderApplication(renderer, true);
            // The log is static, so it is cleared to see only what this application's lamp logs.
            LampRule.Log.Clear();
            app.SemanticSceneGraph = new Group(new Lamp("a4", 2), new Cube());
            app.BackgroundColor = new C4f(0, 0, 1, 1);
            app.GlobalFillMode = FillMode.Point;
            app.GlobalCullMode = CullMode.None;
            // With the cube from (1,1,1) to (3,5,7), the asserts expect the centre (2,3,4) and the
            // view placed sqrt(56) back along negative y from it.
            app.CenterScene();
            int frames = 0;
            app.RenderTask.PostRendered += (s, e) => frames++;
            double t0 = Kernel.T;

            Run(app, () => frames >= 5);

            Assert.Contains(LampRule.Log, line => line.StartsWith("render a4"));
            Assert.True(Kernel.T > t0);
            // The background (0,0,1,1) is expected on the form as pure blue, and the fill and cull
            // modes are expected to reach the renderer.
            Assert.Equal(Color.Blue.ToArgb(), ((Form)app.RenderView).BackColor.ToArgb());
            Assert.Equal(FillMode.Point, renderer.FillMode);
            Assert.Equal(CullMode.None, renderer.CullMode);
            Assert.Equal(new V3d(2, 3, 4), app.SceneGraphBoundingBox.Center);
            Assert.Equal(new V3d(2, 3 - System.Math.Sqrt(56), 4), app.MainViewTrafo.Location.Val);
            Assert.Same(app.MainViewTrafo, app.EnvironmentMap.Get<ControllableViewTrafo>("MainViewTrafo"));
            Assert.Same(app.MainCamera, app.EnvironmentMap.Get<ICamera>("MainCamera"));
        }

        #endregion

        #region A5 Application host, task panel, saving

        [Fact]
        public void RenderApplicationRunsItsTasksEveryCycleDelayedOrTriggeredUntilRemoved()
        {
            var app = new RenderApplication();
            var events = new List<string>();
            // events.Count is 1 only at the very first "adding", so only the first add is
            // cancelled; that is the lone leading "adding" in the expected list.
            app.AddingRenderTask += (s, e) => { events.Add("adding"); e.Cancel = events.Count == 1; };
            app.AddedRenderTask += (s, e) => events.Add("added");
            app.RemovingRenderTask += (s, e) => events.Add("removing");
            app.RemovedRenderTask += (s, e) => events.Add("removed");
            CountingTask every = new CountingTask(), delayed = new CountingTask(), triggered = new CountingTask();
            bool fire = false;
            int before = -1;
            app.AddTask("every", every);        // cancelled
            Assert.Null(app.GetTask("every"));
            // The indexer adds the same task again, this time without cancellation.
            app["every"] = every;
            // The test expects this delayed task to be performed exactly once during the run.
            app.AddTask("delayed", delayed, 60.0);
            app.AddTask("triggered", triggered, () => fire);

            // Steps: wait for three runs of the every-cycle task, then record the triggered task's
            // count and open its trigger, then wait for two triggered runs. before being 0 shows
            // the trigger held that task back until then.
            Run(() => app.Run(new Form()), () => every.Performed >= 3, Do(() => { before = triggered.Performed; fire = true; }), () => triggered.Performed >= 2);

            Assert.Same(triggered, app["triggered"]);
            Assert.Equal(0, before);
            Assert.True(every.Performed >= 5);
            Assert.Equal(1, delayed.Performed);
            // Each task got exactly one Init and one added signal, including the one added through
            // the indexer after the cancelled call.
            Assert.True(new[] { every, delayed, triggered }.All(t => t.Added == 1 && t.Initialised == 1));
            app.RemoveTask("every");
            int performed = every.Performed;
            // One more pass over the command queue after RemoveTask must not perform the removed
            // task again.
            Kernel.CQ.ProcessCommands();
            Assert.Equal(performed, every.Performed);
            Assert.Null(app.GetTask("every"));
            Assert.Equal(new[] { "adding", "adding", "added", "adding", "added", "adding", "added", "removing", "removed" }, events);
        }

        [Fact]
        public void TaskPanelEditsTheSelectedTasksFillCullAndShowsItsBackground()
        {
            var app = new SimpleRenderApplication(new StandInRenderer(null), true);
            app.RenderApplication.ControlSceneGraph = RenderApplication.CreateRenderTaskUIBindings();
            // The task UI bindings open forms with a properties panel and a task combo box; Single
            // expects exactly one of each among the open forms.
            var panel = Application.OpenForms.Cast<Form>().SelectMany(f => f.Controls.OfType<RenderTaskPropertiesControl>()).Single();
            var tasks = Application.OpenForms.Cast<Form>().SelectMany(f => f.Controls.OfType<ComboBox>()).Single();
            var red = new C4f(1, 0, 0, 1);

            // Steps: the panel first shows solid fill and counter-clockwise culling. Clicks on
            // wireframe and no culling must then reach the application. Finally, a red background
            // set on the application must come back as the colour of the panel's button.
            Run(app,
                () => panel.FillSolidRadioButton.Checked && panel.CullingCounterClockWiseRadioButton.Checked,
                Do(() => { panel.FillWireframeRadioButton.PerformClick(); panel.CullingNoneRadioButton.PerformClick(); }),
                () => app.GlobalFillMode == FillMode.Wireframe && app.GlobalCullMode == CullMode.None,
                Do(() => app.BackgroundColor = red),
                () => panel.BackgroundColorButton.BackColor.ToArgb() == Color.Red.ToArgb());
            // After the control graph is replaced by an empty leaf, the asserts expect the panel
            // to keep its last state and "Main" to stay selected.
            app.RenderApplication.ControlSceneGraph = EmptyLeaf.Singleton;

            Assert.Equal("Main", tasks.SelectedItem);
            Assert.True(panel.FillWireframeRadioButton.Checked && panel.CullingNoneRadioButton.Checked);
        }

        [Fact]
        public void UIBindingsTakeUpTasksAddedLater()
        {
            var app = new RenderApplication();
            app.ControlSceneGraph = RenderApplication.CreateRenderTaskUIBindings();
            var renderer = new StandInRenderer(null);
            // "first" is added before InitApplication and "second", with clockwise culling, after
            // it, so the bindings must take up a task they did not see at start.
            app.AddTask("first", new RenderTask(renderer, new StandInRenderToTextureTarget(8, 8), null, ""));
            app.InitApplication();
            var second = new RenderTask(renderer, new StandInRenderToTextureTarget(8, 8), null, "") { GlobalCullMode = CullMode.Clockwise };
            app.AddTask("second", second);
            app.EnvironmentMap.Get<ListSelection<string>>(RenderApplication.Property.AvailableRenderTasks).SelectedItem = "second";
            // One traversal of the control graph lets the bindings pick up the new task and the
            // selection without a message loop.
            app.ControlSceneGraph.Nop(app.RootState);
            // Last is used because forms of the same kind from other bindings may still be open.
            var panel = Application.OpenForms.Cast<Form>().SelectMany(f => f.Controls.OfType<RenderTaskPropertiesControl>()).Last();
            var tasks = Application.OpenForms.Cast<Form>().SelectMany(f => f.Controls.OfType<ComboBox>()).Last();

            Assert.Equal(new[] { "first", "second" }, tasks.Items.Cast<string>());
            Assert.Equal("second", tasks.SelectedItem);
            Assert.True(panel.CullingClockWiseRadioButton.Checked);
            // The click must write the fill mode back to the selected task.
            panel.FillPointRadioButton.PerformClick();
            Assert.Equal(FillMode.Point, second.GlobalFillMode);
            // Disposing both forms keeps later searches over the open forms from finding them.
            panel.FindForm().Dispose();
            tasks.FindForm().Dispose();
        }

        [Fact]
        public void SaveToFileAndLoadFromFileRoundTripTheInitAndControlGraphs()
        {
            var app = new RenderApplication();
            app.InitSceneGraph = new Group(new RendererBinding { Type = typeof(StandInRenderer) }, new RenderUI.RenderFormBinding { Name = "Saved", Width = 64 });
            app.ControlSceneGraph = RenderApplication.CreateRenderTaskUIBindings();
            // The file is deleted right after loading, so the asserts check only the loaded copy.
            var file = Path.GetTempFileName();
            app.SaveToFile(file);
            var loaded = new RenderApplication();
            loaded.LoadFromFile(file);
            File.Delete(file);

            // The order and properties of the init bindings survive the round trip. The last node
            // of the UI graph keeps its binder type and list selection key.
            var init = ((Group)loaded.InitSceneGraph).SubNodes.ToArray();
            Assert.Equal(typeof(StandInRenderer), ((RendererBinding)init[0]).Type);
            Assert.Equal("Saved", ((RenderUI.RenderFormBinding)init[1]).Name);
            Assert.Equal(64, ((RenderUI.RenderFormBinding)init[1]).Width);
            var multi = (UIMultiBinding)((Group)loaded.ControlSceneGraph).SubNodes.Last();
            Assert.Equal(typeof(RenderTaskPropertiesControlBinder), multi.UIBinding.BinderType);
            Assert.Equal(RenderApplication.Property.AvailableRenderTasks, multi.ListSelection);
        }

        #endregion

        #region A6 Hot keys of the controllable task, A9 panorama

        [Fact]
        public void HotKeysCycleFillAndCullToggleOverlaysAndSaveScreenshotsAndPanoramas()
        {
            // The store lives under the per-test directory, so Dispose deletes it.
            var store = new DiskStore(Path.Combine(m_desktop, "store"));
            var port = FreePort();
            var app = new SimpleRenderApplication(new StandInRenderer(null), true);
            var window = app.RenderView;
            // Green (0,1,0,1) has the ARGB value of Color.Lime, which the asserts look for in the
            // screenshot and the panorama.
            app.BackgroundColor = new C4f(0, 1, 0, 1);
            app.MainViewTrafo.Forward.Val = new V3d(0, 1, 1);
            // Kept so the end can check that the panorama left the view direction as it was.
            var forward = app.MainViewTrafo.Forward.Val;
            // The statistics file is expected in the per-test directory given here.
            app.RenderTask.AddResourceManagerTriggers(m_desktop);
            var output = new StringWriter();
            var console = Console.Out;
            // While the server runs, the screenshot store variable points at it, and a screenshot
            // sent there is read back below as the only Blob.
            using (new DiskStoreServer(store, port))
            {
                Environment.SetEnvironmentVariable("JALLADOR_SCREENSHOT_STORE", "http://localhost:" + port + "/");
                // Console output is captured for the help text and statistics, and it is restored
                // together with the variable in finally, even if a step fails.
                Console.SetOut(output);
                try
                {
                    // Alt+W three times cycles fill through Line, Point and Fill, and Alt+O twice
                    // sets cull None and then Clockwise. F and L turn on the fps overlay and the
                    // headlight. H and Alt+S have no step of their own, since their printed text
                    // is checked at the end. Alt+F12, and Menu followed by F12, each save one
                    // screenshot. F11 saves one panorama, and T followed by F1 writes the cache
                    // statistics file.
                    Run(app,
                        Press(window, Keys.Alt | Keys.W), () => app.GlobalFillMode == FillMode.Line,
                        Press(window, Keys.Alt | Keys.W), () => app.GlobalFillMode == FillMode.Point,
                        Press(window, Keys.Alt | Keys.W), () => app.GlobalFillMode == FillMode.Fill,
                        Press(window, Keys.Alt | Keys.O), () => app.GlobalCullMode == CullMode.None,
                        Press(window, Keys.Alt | Keys.O), () => app.GlobalCullMode == CullMode.Clockwise,
                        Press(window, Keys.F), () => app.OverlayFpsEnabled,
                        Press(window, Keys.L), () => app.HeadLightEnabled,
                        Press(window, Keys.H), Press(window, Keys.Alt | Keys.S),
                        Press(window, Keys.Alt | Keys.F12), () => Desktop("Screenshot").Length == 1,
                        Press(window, Keys.Menu), Press(window, Keys.F12), () => Desktop("Screenshot").Length == 2,
                        Press(window, Keys.F11), () => Desktop("Panorama").Length == 1,
                        Press(window, Keys.T), Press(window, Keys.F1), () => File.Exists(Path.Combine(m_desktop, "cacheStatistics.txt")));
                }
                finally { Console.SetOut(console); Environment.SetEnvironmentVariable("JALLADOR_SCREENSHOT_STORE", null); }
            }

            // Single expects exactly one stored blob, byte-equal to one of the two desktop
            // screenshots.
            var blob = store.Load<Blob>(store.ListPrimaryKeys(typeof(Blob)).Single());
            var screenshots = Desktop("Screenshot").Select(File.ReadAllBytes).ToArray();
            Assert.Contains(screenshots, s => s.SequenceEqual(blob.Data));
            using (var shot = new Bitmap(new MemoryStream(blob.Data)))
            using (var panorama = new Bitmap(Desktop("Panorama").Single()))
            {
                // The screenshot's centre pixel (400, 300) shows the background. The panorama is
                // six 256-pixel square tiles side by side, and (5 * 256 + 9, 9) = (1289, 9) lies
                // just inside the last tile.
                Assert.Equal(new Size(800, 600), shot.Size);
                Assert.Equal(Color.Lime.ToArgb(), shot.GetPixel(400, 300).ToArgb());
                Assert.Equal(new Size(6 * 256, 256), panorama.Size);
                Assert.Equal(Color.Lime.ToArgb(), panorama.GetPixel(5 * 256 + 9, 9).ToArgb());
            }
            // The forward direction must be back to its earlier value within 1e-9.
            Assert.InRange((app.MainViewTrafo.Forward.Val - forward).Length, 0, 1e-9);
            foreach (var help in new[] { "toggle fps overlay", "toggles info overlay", "toggles headlight", "toggles double sided lighting", "semantic scene graph:" }) Assert.Contains(help, output.ToString());
            // The first line of the statistics file must also have been printed.
            Assert.Contains(File.ReadAllLines(Path.Combine(m_desktop, "cacheStatistics.txt"))[0], output.ToString());
        }

        #endregion

        #region A13 SpaceNavigator

        [Fact]
        public void SpaceNavigatorWarnsWithoutADevice()
        {
            var renderer = new StandInRenderer(null);
            var window = renderer.CreateWindowedRenderForm(100, 100, "A13");
            var task = new ControllableRenderTask(renderer, window, null, "", true);
            task.Init();
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            // With no device attached, adding the controller is expected to print a warning yet
            // still add a controller action that reports itself as not connected. The console is
            // restored and the window disposed even if adding throws.
            try { task.AddSpaceNavigatorController(ControllerActionSpaceNavigator.Mode.FirstPerson, 1, 1); }
            finally { Console.SetOut(console); ((Form)window).Dispose(); }
            Assert.Contains("WARNING: SpaceNavigator could not be initialized", output.ToString());
            Assert.False(task.CameraController.StandardActions.OfType<ControllerActionSpaceNavigator>().Single().IsConnected);
        }

        #endregion
    }
}
