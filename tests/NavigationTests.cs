using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Jallador.Math;
using Jallador.Rendering;
using Jallador.Rendering.SlimDx10;
using Jallador.Rendering.StandIn;
using Jallador.Runtime;
using Xunit;

namespace Jallador.Tests
{
    using Keys = System.Windows.Forms.Keys;

    /// <summary>A WinForms control whose input events the tests raise.</summary>
    class InputPanel : Panel
    {
        public InputPanel() { Size = new Size(100, 100); }
        /// <summary>
        /// Returns the event args so a test can read SuppressKeyPress after a handler has run.
        /// </summary>
        public KeyEventArgs Key(Keys key, bool down) { var e = new KeyEventArgs(key); if (down) OnKeyDown(e); else OnKeyUp(e); return e; }
        public void Press(char c) { OnKeyPress(new KeyPressEventArgs(c)); }
        public void Button(MouseButtons b, int x, int y, bool down) { var e = new MouseEventArgs(b, 1, x, y, 0); if (down) OnMouseDown(e); else OnMouseUp(e); }
        public void MoveTo(int x, int y) { OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, x, y, 0)); }
        public void Wheel(int delta) { OnMouseWheel(new MouseEventArgs(MouseButtons.None, 0, 0, 0, delta)); }
        public void LoseFocus() { OnLostFocus(EventArgs.Empty); }
        /// <summary>
        /// One press, a single move by (dx, dy) and a release at the moved point; the default start
        /// (50, 50) is the centre of the 100 by 100 panel.
        /// </summary>
        public void Drag(MouseButtons b, int dx, int dy, int x = 50, int y = 50) { Button(b, x, y, true); MoveTo(x + dx, y + dy); Button(b, x + dx, y + dy, false); }
    }

    public class NavigationTests
    {
        static readonly IRenderer s_renderer = new StandInRenderer(new RendererInitProperties());
        /// <summary>
        /// Near distance 1, far 100, aspect 1, with the same argument order as in the rendering
        /// tests.
        /// </summary>
        static readonly ICamera s_perspective = new PerspectiveCamera(System.Math.PI / 2, 1, 100, 1, s_renderer);

        static void Near(double expected, double actual) { Assert.InRange(actual, expected - 1e-9, expected + 1e-9); }

        static void Near(V3d expected, V3d actual) { Near(expected.X, actual.X); Near(expected.Y, actual.Y); Near(expected.Z, actual.Z); }

        /// <summary>10 units in front of the origin, z up.</summary>
        static ControllableViewTrafo View() { return new ControllableViewTrafo(new V3d(0, -10, 0), V3d.YAxis, V3d.ZAxis); }

        /// <summary>Drags the mouse over a control of a CameraController that has the action on the button.</summary>
        static ControllableViewTrafo Drag(IControllerAction action, MouseButtons button, int dx, int dy, ICamera camera = null)
        {
            var view = View();
            var panel = new InputPanel();
            // The controller is disposed before the view is returned, so the view holds exactly
            // the pose after one drag.
            using (var controller = new CameraController(camera ?? s_perspective, view, panel))
            {
                (button == MouseButtons.Left ? controller.LeftActions : button == MouseButtons.Middle ? controller.MiddleActions : controller.RightActions).Add(action);
                panel.Drag(button, dx, dy);
            }
            return view;
        }

        #region A1 WinForms events into the kernel's event queue

        [Fact]
        public void ControlEventsReachTheKernelEventQueueAndTable()
        {
            var panel = new InputPanel();
            var id = Guid.NewGuid();
            var events = new List<IEvent>();
            // Filtering on the Sender id keeps out events that other attached controls send to the
            // shared queue.
            using (Kernel.EQ.Subscribe(e => { if (e.Sender == id) events.Add(e); }))
            {
                using (panel.AttachToKernelEQ(id))
                {
                    panel.Key(Keys.A, true);
                    // While a key or button is held, its entry in the event table for this sender
                    // is on.
                    Assert.True(Kernel.EventTable[Jallador.Runtime.Keys.A, id].IsOn);
                    panel.Press('a');
                    panel.Button(MouseButtons.Left, 3, 4, true);
                    Assert.True(Kernel.EventTable[MouseEvents.Left, id].IsOn);
                    panel.Button(MouseButtons.Left, 7, 9, false);
                    panel.Wheel(120);
                    panel.Key(Keys.A, false);
                }
                // Attaching is undone by disposal, so this key press adds nothing to the list.
                panel.Key(Keys.B, true);
            }

            Assert.False(Kernel.EventTable[Jallador.Runtime.Keys.A, id].IsOn);
            Assert.False(Kernel.EventTable[MouseEvents.Left, id].IsOn);
            var a = KeyEvents.Get(Jallador.Runtime.Keys.A);
            // Button down and up each give a Left event, and the release also yields LeftClick.
            // Its delta is release minus press: (7-3, 9-4) = (4,5).
            Assert.Equal(new EventDescription[] { a, KeyEvents.KeyPress, MouseEvents.Left, MouseEvents.Left, MouseEvents.LeftClick, MouseEvents.Wheel, a },
                events.Select(e => e.Description));
            Assert.Equal('a', ((IEvent<char>)events[1]).Args);
            Assert.Equal(new V2i(3, 4), ((IEvent<V2i>)events[2]).Args);
            var click = ((IEvent<MouseEvents.ClickArgs>)events[4]).Args;
            Assert.Equal(new V2i(4, 5), click.Delta);
            Assert.Equal(new V2i(7, 9), click.Position);
            Assert.Equal(120, ((IEvent<int>)events[5]).Args);
        }

        [Fact]
        public void LostFocusEndsHeldKeysAndTheMenuKeyIsSuppressedByDefault()
        {
            var id = Guid.NewGuid();
            var ends = new List<EventDescription>();
            // Collects every event from this sender that is not the begin part of a begin/end
            // pair, that is, ends and plain events.
            using (Kernel.EQ.Subscribe(e => { var b = e as IBeginEndEvent; if (e.Sender == id && (b == null || !b.IsBegin)) ends.Add(e.Description); }))
            {
                var panel = new InputPanel();
                panel.AttachToKernelEQ(id);
                panel.Key(Keys.B, true);
                // By default the Menu key press is suppressed, yet the key still counts as held.
                Assert.True(panel.Key(Keys.Menu, true).SuppressKeyPress);
                // Losing focus ends both held keys, B and Menu, and adds one LostFocus event,
                // three in all.
                panel.LoseFocus();
                Assert.False(Kernel.EventTable[Jallador.Runtime.Keys.B, id].IsOn);
                Assert.Equal(3, ends.Count);
                Assert.True(new HashSet<EventDescription>(ends).SetEquals(new[] { KeyEvents.Get(Jallador.Runtime.Keys.B), KeyEvents.Get(Jallador.Runtime.Keys.Menu), WinFormEventConverter.Events.LostFocus }));

                var plain = new InputPanel();
                // The id is replaced inside the call, so the later table lookup refers to this
                // panel. With flags 0, Menu is not suppressed and lost focus leaves B held.
                plain.AttachToKernelEQ(id = Guid.NewGuid(), 0);     // no flags
                plain.Key(Keys.B, true);
                Assert.False(plain.Key(Keys.Menu, true).SuppressKeyPress);
                plain.LoseFocus();
                Assert.True(Kernel.EventTable[Jallador.Runtime.Keys.B, id].IsOn);
            }
        }

        #endregion

        #region A7 Camera controller, actions and triggers

        [Fact]
        public void CameraControllerMovesTheViewAsTheDragSaysAndFiresTriggers()
        {
            var panel = new InputPanel();
            var view = View();
            var controller = new CameraController(s_perspective, view, panel);
            controller.LeftActions.Add(new ControllerActionMayaRollingBall(V3d.Zero, 1));
            controller.RightActions.Add(new ControllerActionMayaZoom(1));
            controller.MiddleActions.Add(new ControllerActionMayaPan(1));
            Ray3d picked = default(Ray3d);
            controller.LeftClick.Add(new ControllerActionPick(ray => picked = ray));
            int changes = 0, fired = 0;
            controller.Changed += (s, e) => changes++;
            controller.AddTrigger(new Trigger("F: count", s => s.IsKeyPressed(Keys.F), s => fired++));

            // A 10-pixel orbit keeps the distance 10 and keeps the view aimed at the origin. The
            // click on release gives the pick action the ray through (60, 50).
            panel.Drag(MouseButtons.Left, 10, 0);       // orbit about the centre
            Near(10, view.Location.Val.Length);
            Assert.True(view.Location.Val.X != 0);
            Near(-view.Location.Val.Normalized, view.Forward.Val);
            Near(s_perspective.CalculatePickRay(new V2i(60, 50), new V2i(100, 100)).Direction, picked.Direction);

            // A 20-pixel vertical right drag at factor 1 brings the distance from 10 to 9.8.
            panel.Drag(MouseButtons.Right, 0, 20);      // zoom in
            Near(9.8, view.Location.Val.Length);

            var location = view.Location.Val;
            var lookAt = view.LookAt.Val;
            // At factor 1, 10 and 5 pixels move the view by 0.1 along right and 0.05 against up.
            // LookAt moves by the same amount, so the direction is unchanged.
            panel.Drag(MouseButtons.Middle, 10, 5);     // pan
            Near(view.Right.Val * 0.1 - view.Up.Val * 0.05, view.Location.Val - location);
            Near(view.Location.Val - location, view.LookAt.Val - lookAt);
            Assert.True(changes >= 3);

            // Triggers are checked only inside PerformStandardActions: not before F is down, once
            // while it is down, and not again after release.
            controller.PerformStandardActions();
            panel.Key(Keys.F, true);
            controller.PerformStandardActions();
            panel.Key(Keys.F, false);
            controller.PerformStandardActions();
            Assert.Equal(1, fired);
            controller.Dispose();
        }

        [Fact]
        public void CursorOptionsSetBeforeInitReachTheState()
        {
            var panel = new InputPanel();
            // The final false leaves the controller uninitialised until Init.
            using (var controller = new CameraController(s_perspective, View(), panel, false))
            {
                Assert.True(controller.MouseCursorStopsAtScreenBorder);
                controller.MouseCursorStopsAtScreenBorder = false;
                controller.MouseCursorHidingEnabled = true;
                // Init copies the options set beforehand into State; after Init, the setters write
                // to State directly.
                controller.Init();
                Assert.False(controller.State.MouseCursorStopsAtScreenBorder);
                Assert.True(controller.State.MouseCursorHidingEnabled);
                controller.MouseCursorHidingEnabled = false;
                Assert.False(controller.State.MouseCursorHidingEnabled);
            }
        }

        [Fact]
        public void OrbitActionsKeepTheDistanceToTheCentre()
        {
            // Each orbit action moves the eye off both x and z for a diagonal drag, keeps it 10
            // units from the centre and keeps it facing the centre.
            foreach (var orbit in new IControllerAction[] { new ControllerActionMayaRollingBall(V3d.Zero, 1),
                new ControllerActionRollingBall(V3d.Zero, 1), new ControllerActionExploreOrient(V3d.Zero, 1) })
            {
                var view = Drag(orbit, MouseButtons.Left, 10, 5);
                Near(10, view.Location.Val.Length);
                Assert.True(view.Location.Val.X != 0 && view.Location.Val.Z != 0);
                Near(-view.Location.Val.Normalized, view.Forward.Val);
            }
        }

        [Fact]
        public void PanActionsMoveLocationAndLookAtTogether()
        {
            var view = Drag(new ControllerActionPan(1, 1), MouseButtons.Middle, 10, 5);
            Near(new V3d(0, -10, 0) + view.Right.Val * 0.1 - view.Up.Val * 0.05, view.Location.Val);
            Near(V3d.YAxis, view.Forward.Val);

            var ortho = new OrthoCamera(4, 1, 100, 2, s_renderer);
            var orthoView = Drag(new ControllerActionMayaPan(1), MouseButtons.Middle, 10, 5, ortho);
            // For the ortho camera the pan scales with the view size over the 100-pixel panel.
            // Width 4 gives 10/100 * 4 = 0.4, and height 4 / 2 = 2 gives 5/100 * 2 = 0.1.
            Near(new V3d(0, -10, 0) + orthoView.Right.Val * 0.4 - orthoView.Up.Val * 0.1, orthoView.Location.Val);

            // Ctrl held: ControllerActionPan waits
            var panel = new InputPanel();
            var still = View();
            var controller = new CameraController(s_perspective, still, panel);
            controller.MiddleActions.Add(new ControllerActionPan(1, 1));
            // While Ctrl is held, a middle drag leaves the view exactly where it was.
            panel.Key(Keys.ControlKey | Keys.Control, true);
            panel.Drag(MouseButtons.Middle, 10, 5);
            Near(new V3d(0, -10, 0), still.Location.Val);
        }

        [Fact]
        public void ZoomActionsChangeTheDistanceOrTheOrthoWidth()
        {
            // a vertical drag zooms even without an x factor
            Near(9.8, Drag(new ControllerActionMayaZoom(0, 1), MouseButtons.Right, 0, 20).Location.Val.Length);
            // A back-and-forth action moves the other way for the same drag: 10 becomes 10.2.
            Near(10.2, Drag(new ControllerActionBackAndForth(1), MouseButtons.Right, 0, 20).Location.Val.Length);

            var ortho = new OrthoCamera(4, 1, 100, 1, s_renderer);
            Drag(new ControllerActionMayaZoom(1), MouseButtons.Right, 0, 20, ortho);
            // On an ortho camera the zoom changes the width instead of the distance: 4 becomes
            // 3.8.
            Near(3.8, ortho.Width.Val);
            Drag(new ControllerActionBackAndForth(1), MouseButtons.Right, 0, 20, ortho);
            Near(3.8 * 1.2, ortho.Width.Val);     // the press already took the width as the step

            // ortho zoom between the zoom-in width at the mouse and the zoom-out width and location
            ortho.Width.Val = 4;
            // The first delegate gives the zoom-out width 8 and location (0,-20,0). The second
            // maps a mouse point (x, y) to (x, -5, y).
            var zoom = new ControllerActionOrthoZoom(100, 1, () => Tup.Create(8.0, new V3d(0, -20, 0)), p => new V3d(p.X, -5, p.Y));
            var panel = new InputPanel();
            var view = View();
            var controller = new CameraController(ortho, view, panel);
            controller.RightActions.Add(zoom);
            // A 50-pixel drag downwards reaches the zoom-out end: width 8 at the given location.
            panel.Drag(MouseButtons.Right, 0, 50);
            Near(8, ortho.Width.Val);
            Near(new V3d(0, -20, 0), view.Location.Val);
            // A 50-pixel drag upwards from (50, 60) reaches width 1 at the point mapped from the
            // press position, (50,-5,60).
            panel.Drag(MouseButtons.Right, 0, -50, 50, 60);
            Near(1, ortho.Width.Val);
            Near(new V3d(50, -5, 60), view.Location.Val);
        }

        [Fact]
        public void LookActionsTurnTheViewInPlace()
        {
            // free fly and orientation yaw about the up vector (z)
            foreach (var look in new IControllerAction[] { new ControllerActionFreeFlyOrientation(1, 1, 0), new ControllerActionOrientation(1, 1, 0) })
            {
                // At factor 1, a 10-pixel horizontal drag turns the view by 0.1 radians about z.
                // The eye stays put and the view stays level; only the sign of the turn is left
                // open.
                var view = Drag(look, MouseButtons.Left, 10, 0);
                Near(new V3d(0, -10, 0), view.Location.Val);
                Near(System.Math.Cos(0.1), view.Forward.Val.Y);
                Near(System.Math.Sin(0.1), System.Math.Abs(view.Forward.Val.X));
                Near(0, view.Forward.Val.Z);
            }

            // Rolling keeps the forward direction and tilts the sky by 0.1 radians about it.
            var rolled = Drag(new ControllerActionRoll(1), MouseButtons.Left, 10, 0);
            Near(V3d.YAxis, rolled.Forward.Val);
            Near(System.Math.Cos(0.1), rolled.Sky.Val.Z);
            Near(System.Math.Sin(0.1), System.Math.Abs(rolled.Sky.Val.X));
        }

        #endregion

        #region A10 FPS, A11 buffers, A12 video frames, A14 banner

        static string Printed(Action action)
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            // The finally restores the console even when the action throws.
            try { action(); } finally { Console.SetOut(console); }
            return output.ToString();
        }

        [Fact]
        public void FpsHelperCountsAndPrintsFrames()
        {
            // The constructor rejects the argument pairs (0, 1) and (2, 1).
            Assert.Throws<ArgumentException>(() => new FpsHelper(0, 1));
            Assert.Throws<ArgumentException>(() => new FpsHelper(2, 1));
            var fps = new FpsHelper(0.05, 0.05);
            var watch = Stopwatch.StartNew();
            // The loop runs for 0.2 seconds, several print periods, so at least one line of the
            // form "N fps" appears.
            var output = Printed(() => { while (watch.Elapsed.TotalSeconds < 0.2) { fps.Perform(); Thread.Sleep(2); } });
            Assert.InRange(fps.Fps, 1, 1000);
            Assert.Matches(@"^\d+ fps\r?\n", output);
        }

        [Fact]
        public void BufferInfoSizesComparesAndSignalsItsLocation()
        {
            int moves = 0;
            var info = BufferInfo.Create(new V3f[4], Guid.NewGuid(), false, (s, e) => moves++);
            // V3f takes 12 bytes, so the 4 elements hold 48; double has no entry in the size
            // table.
            Assert.Equal(12, info.TypeSize);
            Assert.Equal(48, info.DataSize);
            Assert.Equal(16, BufferInfo.GetTypeSize(typeof(C4f)));
            Assert.Throws<KeyNotFoundException>(() => BufferInfo.GetTypeSize(typeof(double)));

            var empty = BufferInfo.CreateEmpty(typeof(int), 48);
            // An empty dummy of 48 bytes may be replaced by real data. Real data can be replaced
            // neither by the dummy nor by itself.
            Assert.True(empty.IsDummy && empty.IsReplaceable(info));
            Assert.False(info.IsReplaceable(empty) || info.IsReplaceable(info));

            info.SignalCacheLocationChanged(ResourceLocation.VideoMemory);
            info.SignalCacheLocationChanged(ResourceLocation.VideoMemory);
            // Reporting the same location twice fires the handler only once, so only actual moves
            // are signalled.
            Assert.Equal(1, moves);
        }

        [Fact]
        public void VideoFrameViewHandsOnTheTargetImage()
        {
            var target = s_renderer.CreateRenderToTextureTarget(4, 2);
            target.BackgroundColor = new C4f(0, 0, 1, 1);
            var view = new VideoFrameView(4, 2, target);
            Image frame = null;
            view.OnUpdated += (s, e) => frame = e.Image;
            // Flush takes the frame from the target into Image and passes that same object to
            // OnUpdated listeners.
            view.Flush();
            Assert.Same(view.Image, frame);
            // (3, 1) is the last pixel of the 4 by 2 target, which is filled with the blue
            // background.
            Assert.Equal(Color.Blue.ToArgb(), ((Bitmap)frame).GetPixel(3, 1).ToArgb());

            // nobody listening: the frame is still taken
            var unwatched = new VideoFrameView(4, 2, target);
            unwatched.Flush();
            Assert.Equal(Color.Blue.ToArgb(), ((Bitmap)unwatched.Image).GetPixel(3, 1).ToArgb());
        }

        [Fact]
        public void BannerPrintsOnce()
        {
            var output = Printed(() => { JalladorInfo.PrintCopyrightNotice("Viewer"); JalladorInfo.PrintCopyrightNotice("Viewer"); });
            // Two calls print the notice only once, followed by a newline.
            Assert.Equal(JalladorInfo.CopyrightNotice("Viewer") + Environment.NewLine, output);
            Assert.Contains(" PelviBex Jallador, Revision", JalladorInfo.CopyrightNotice(null));
        }

        #endregion
    }
}
