using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Jallador.Algodat;
using Jallador.Math;
using Jallador.Rendering;
using Jallador.Rendering.StandIn;
using Jallador.Runtime;
using Xunit;

namespace Jallador.Tests
{
    public class AnimationTests
    {
        static readonly IRenderer s_renderer = new StandInRenderer(new RendererInitProperties());

        static void Near(double expected, double actual) { Assert.InRange(actual, expected - 1e-9, expected + 1e-9); }

        static void Near(V3d expected, V3d actual) { Near(expected.X, actual.X); Near(expected.Y, actual.Y); Near(expected.Z, actual.Z); }

        /// <summary>Runs kernel cycles until done (at most 300), eachCycle in each after the commands queued before.</summary>
        static void RunKernelUntil(Func<bool> done, Action eachCycle = null)
        {
            // The hidden form only keeps Application.Run alive; closing it ends the loop so the
            // kernel can be stopped.
            var form = new Form();
            int cycles = 0;
            Action<CommandQueue> step = null;
            // The step re-enqueues itself each cycle, so it runs after the commands queued before
            // it. It closes the form once done is true or after 300 cycles, and the final Assert
            // then fails on a timeout.
            step = q => { if (eachCycle != null) eachCycle(); if (done() || ++cycles > 300) form.Close(); else q.Enqueue(step); };
            Kernel.CQ.Enqueue(step);
            Kernel.Start(true);
            Application.Run(form);
            Kernel.Stop();
            Assert.True(done());
        }

        [Fact]
        public void WorldTimeSamplesItsProviderEachKernelCycle()
        {
            double now = 10;
            // Each sample adds 0.5 and returns the new value, so dT is 0.5 and T equals the last
            // value handed out.
            WorldTime.TimeProvider = () => now += 0.5;
            int cycles = 0;
            RunKernelUntil(() => ++cycles >= 3);
            Assert.Equal(now, WorldTime.T);
            Assert.Equal(0.5, WorldTime.dT);
            Assert.Equal(now, WorldTime.Time.Val);
        }

        [Fact]
        public void CameraAndValueAnimationsReachTheirEndThroughKernelCyclesAndFinish()
        {
            double now = 0;
            WorldTime.TimeProvider = () => now += 0.1;
            var view = new ControllableViewTrafo(V3d.Zero, V3d.ZAxis, V3d.YAxis);
            var both = (Cmd)view.AnimateLocationAndLookAtCmd(V3d.Zero, new V3d(0, 0, -4), V3d.ZAxis, new V3d(1, 0, -4), 1.0);
            var value = new Value<double>(0);
            var valueCmd = (Cmd)value.AnimateValueCmd(0.0, 10.0, 0.5);
            int finished = 0;
            both.Finished += (s, e) => finished++;
            valueCmd.Finished += (s, e) => finished++;
            var ortho = new OrthoCamera(4, 1, 100, 1, s_renderer);
            var orthoView = new ControllableViewTrafo(V3d.Zero, V3d.ZAxis, V3d.YAxis);
            new ControllerActionOrthoZoom(1, 1, () => Tup.Create(8.0, new V3d(0, 0, -20)), p => V3d.Zero).AnimatedZoomOut(orthoView, ortho, 0.5);
            Kernel.CQ.Enqueue(both);
            Kernel.CQ.Enqueue(valueCmd);

            // The wait covers both Finished events and the ortho zoom-out reaching width 8 at (0,
            // 0, -20).
            RunKernelUntil(() => finished == 2 && ortho.Width.Val == 8 && orthoView.Location.Val == new V3d(0, 0, -20));
            Near(new V3d(0, 0, -4), view.Location.Val);
            // The look-at point (1, 0, -4) minus the final location (0, 0, -4) gives (1, 0, 0), so
            // forward ends on the x axis.
            Near(V3d.XAxis, view.Forward.Val);
            Assert.Equal(10, value.Val);
        }

        [Fact]
        public void FollowPathFollowsTheCurveUntilItsEnd()
        {
            double now = 0;
            WorldTime.TimeProvider = () => now += 0.25;
            var points = new[] { V3d.Zero, new V3d(2, 0, 0), new V3d(2, 2, 0) };
            var path = new KochanekBartelsCurve(new[] { 0.0, 1, 2 }, points);
            var lookAt = new KochanekBartelsCurve(new[] { 0.0, 2 }, new[] { new V3d(0, 0, 10), new V3d(0, 0, 20) });
            var view = new ControllableViewTrafo();
            Kernel.CQ.Enqueue(view.FollowPathCmd(path, lookAt));
            var seen = new List<V3d>();
            // The location is recorded each cycle. After ten samples the location is overwritten
            // with V3d.III, to check whether the command still writes it.
            RunKernelUntil(() => seen.Count >= 12, () => { seen.Add(view.Location.Val); if (seen.Count == 10) view.Location.Val = V3d.III; });

            // With 0.25 per cycle and knots at 0, 1 and 2, sample i lies at time 0.25·i. Sample 4
            // is therefore the middle point, and sample 8 reaches the end.
            for (int i = 0; i <= 8; i++) Near(path.Interpolant(0.25 * i), seen[i]);
            Near(points[1], seen[4]);
            Near(points[2], seen[9]);
            Near(V3d.III, seen[11]);     // past the end the command stopped
            // The final forward points from the path's end (2, 2, 0) toward the look-at curve's
            // end (0, 0, 20).
            Near((new V3d(0, 0, 20) - points[2]).Normalized, view.Forward.Val);
        }

        [Fact]
        public void ValueAnimatorReadsTheStartOnceMirrorsLoopsAndStops()
        {
            var from = new Value<double>(0);
            var anim = new ValueAnimator<double>(from, new Value<double>(10), 1, null, null, null, null);
            from.Val = 5;
            var seen = new List<double>();
            anim.Interpolant.AfterSet += (s, e) => seen.Add(e.Value);
            int finished = 0;
            anim.Finished += (s, e) => finished++;
            anim.Mirror.Val = true;
            // The first time, 3, starts the run with the start value 0 read at construction, so
            // the later 5 is ignored. Mirroring runs 0→10 over one second and back over the next,
            // so 4.5 gives 5. The run finishes at 5, and 6 adds no sample.
            foreach (var t in new[] { 3, 3.5, 4, 4.5, 5, 6 }) anim.Time.Val = t;
            Assert.Equal(new[] { 0.0, 5, 10, 5, 0 }, seen);
            Assert.Equal(1, finished);

            var clock = new Value<double>(0);
            bool stop = false;
            var looped = new ValueAnimator<double>(0, 10, 1, Mapping.EaseInEaseOut, () => stop, clock);
            looped.Loop.Val = true;
            looped.Finished += (s, e) => finished++;
            clock.Val = 0;
            clock.Val = 0.25;
            // At 0.25, the expected 1.5625 is 10·(3t²−2t³) = 10·0.15625. At 1.75 the loop restarts
            // each second, so t = 0.75 gives 8.4375.
            Near(1.5625, looped.Interpolant.Val);
            clock.Val = 1.75;
            Near(8.4375, looped.Interpolant.Val);
            stop = true;
            clock.Val = 2;
            stop = false;
            clock.Val = 2.5;
            // Stop returned true at 2, so 2.5 changes nothing even though stop is false again.
            Near(8.4375, looped.Interpolant.Val);
            Assert.Equal(2, finished);
        }

        [Fact]
        public void CubeMapLooksInSixDirectionsAndRestoresTheView()
        {
            var view = new ControllableViewTrafo(V3d.Zero, V3d.ZAxis, V3d.YAxis);
            var forwards = new List<V3d>();
            Image[] faces = null;
            bool restored = false;
            var queue = new CommandQueue();
            queue.Enqueue(new CreateCubeMapCmd(s_renderer, view, 8, new C4f(1, 0, 0, 1), t => { }, f => faces = f, () => restored = true));
            // Seven cycles are processed: six faces, then a seventh in which the view is restored.
            for (int i = 0; i < 7; i++) { queue.ProcessCommands(); forwards.Add(view.Forward.Val); }

            Assert.Equal(6, forwards.Take(6).Select(f => new V3d(System.Math.Round(f.X), System.Math.Round(f.Y), System.Math.Round(f.Z))).Distinct().Count());
            Near(V3d.YAxis, forwards[4]);
            Near(-V3d.YAxis, forwards[5]);
            Assert.True(restored);
            // Pixel (7, 7) is the last pixel of the 8×8 face, painted in the red clear colour.
            Assert.Equal(Color.Red.ToArgb(), ((Bitmap)faces[5]).GetPixel(7, 7).ToArgb());
            Near(V3d.ZAxis, view.Forward.Val);
            Near(V3d.YAxis, view.Sky.Val);
        }
    }
}
