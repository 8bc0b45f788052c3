/*
 * Exercises the static kernel cycle: Run with a render form, rendering only on request or when
 * forced, the per-cycle PreCQ and PostCQ events and command processing, the frame rate command,
 * and Start and Stop with and without a message loop. CloseAfter is the common driver. It enqueues
 * a command that re-enqueues itself each cycle, runs a given action, and closes the form after a
 * set number of cycles, which ends the loop. The tests remove their handlers and reset the shared
 * flags afterwards, since the kernel's state outlives each test.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Jallador.Commands;
using Jallador.Runtime;
using Jallador.Sdk;
using Xunit;

namespace Jallador.Tests
{
    public class KernelTests
    {
        class RenderForm : Form, IRenderForm
        {
            public int PreRenders, PostRenders;
            public event EventHandler RenderingRequired;
            public void PreRender() { PreRenders++; }
            public void PostRender() { PostRenders++; }
            /// <summary>
            /// Raises the render request that the kernel is expected to answer with one render
            /// between PreRender and PostRender.
            /// </summary>
            public void Require() { RenderingRequired(this, EventArgs.Empty); }
        }

        /// <summary>Closes the form after the given number of kernel cycles; until then runs eachCycle.</summary>
        static void CloseAfter(Form form, int cycles, Action eachCycle)
        {
            long start = Kernel.Cycles;
            Action<CommandQueue> closer = null;
            // eachCycle also runs in the closing cycle, so a 10-cycle wait runs it on every cycle
            // counted from start.
            closer = q => { eachCycle(); if (Kernel.Cycles - start >= cycles) form.Close(); else q.Enqueue(closer); };
            Kernel.CQ.Enqueue(closer);
        }

        [Fact]
        public void RunRendersWhenRequiredAndProcessesCommandsEachCycle()
        {
            int rendered = 0, pre = 0, post = 0, commands = 0;
            EventHandler onRendering = (s, e) => rendered++, onPre = (s, e) => pre++, onPost = (s, e) => post++;
            Kernel.OnRendering += onRendering; Kernel.PreCQ += onPre; Kernel.PostCQ += onPost;
            long start = Kernel.Cycles;
            double t0 = Kernel.T;
            var form = new RenderForm();
            // Only the first command requests rendering, so exactly one render and one PreRender
            // and PostRender pair are expected.
            CloseAfter(form, 10, () => { if (commands++ == 0) form.Require(); });
            Kernel.Run(form);
            Kernel.OnRendering -= onRendering; Kernel.PreCQ -= onPre; Kernel.PostCQ -= onPost;

            Assert.Equal(1, rendered);
            Assert.Equal(1, form.PreRenders);
            Assert.Equal(1, form.PostRenders);
            Assert.True(Kernel.T > t0 && Kernel.dT > 0);
            long cycles = Kernel.Cycles - start;
            // PreCQ, PostCQ and the closing command are each expected to run once per kernel
            // cycle.
            Assert.Equal(cycles, pre);
            Assert.Equal(cycles, post);
            Assert.Equal(cycles, commands);
        }

        [Fact]
        public void ForceMaxFramerateRendersEveryCycle()
        {
            int rendered = 0;
            EventHandler onRendering = (s, e) => rendered++;
            Kernel.OnRendering += onRendering;
            long start = Kernel.Cycles;
            var queue = new CommandQueue();
            queue.Enqueue(new ForceMaxFramerate());
            var form = new RenderForm();
            // The private queue is processed inside the kernel's command step, so
            // ForceMaxFramerate runs during the first cycle.
            CloseAfter(form, 10, queue.ProcessCommands);
            Kernel.Run(form);
            Kernel.OnRendering -= onRendering;
            Kernel.NeedProcessing = false;

            // Up to two cycles may pass without a render before forcing takes effect.
            Assert.InRange(rendered, Kernel.Cycles - start - 2, Kernel.Cycles - start);
        }

        [Fact]
        public void MeasureFrameratePrintsEveryHundredFramesUntilStopped()
        {
            var queue = new CommandQueue();
            var measure = new MeasureFramerate();
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            queue.Enqueue(measure);
            // After 101 passes, exactly one line is expected, printed after the hundredth frame.
            for (int i = 0; i < 101; i++) queue.ProcessCommands();
            Console.SetOut(console);

            // The pattern accepts digits, separators and exponent signs, so any culture's number
            // formatting matches.
            Assert.Matches(@"^[\d.,E+-]+ fps\r?\n$", output.ToString());
            Assert.True(Kernel.NeedProcessing);
            Assert.True(measure.Fps >= 0);

            measure.Stop();
            Kernel.NeedProcessing = false;
            // After Stop, one more pass must not set the processing flag again.
            queue.ProcessCommands();
            Assert.False(Kernel.NeedProcessing);
        }

        [Fact]
        public void StartRunsTheCycleUntilStop()
        {
            // without a message loop: on a background thread
            var ran = new ManualResetEvent(false);
            // Without a message loop the cycle runs on a background thread, and the enqueued
            // command signals from there.
            Kernel.Start(false);
            Kernel.CQ.Enqueue(q => ran.Set());
            Assert.True(ran.WaitOne(5000));
            Kernel.Stop();
            Thread.Sleep(100);
            long stopped = Kernel.Cycles;
            // Two 100 ms waits show that the cycle count no longer changes once Stop has taken
            // effect.
            Thread.Sleep(100);
            Assert.Equal(stopped, Kernel.Cycles);

            // with the caller's own message loop
            var form = new Form();
            long start = Kernel.Cycles;
            // With true, the kernel cycles inside the caller's Application.Run.
            Kernel.Start(true);
            CloseAfter(form, 5, () => { });
            Application.Run(form);
            Kernel.Stop();
            Assert.True(Kernel.Cycles - start >= 5);

            stopped = Kernel.Cycles;
            var idle = new Form();
            var timer = new System.Windows.Forms.Timer { Interval = 300 };
            timer.Tick += (s, e) => { timer.Stop(); idle.Close(); };
            timer.Start();
            // A 300 ms loop after Stop must add no cycles.
            Application.Run(idle);
            Assert.Equal(stopped, Kernel.Cycles);
            // Drains whatever is left on the shared queue so it cannot run in a later test.
            Kernel.CQ.ProcessCommands();
        }

        [Fact]
        public void StartRendersWithoutARenderForm()
        {
            // The private static render form is cleared so that a form left by an earlier Run
            // plays no part here.
            typeof(Kernel).GetField("s_renderForm", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            int rendered = 0;
            EventHandler onRendering = (s, e) => rendered++;
            Kernel.OnRendering += onRendering;
            var form = new Form();
            Kernel.Start(true);
            // The flag is set only until the first render, so exactly one render is expected.
            CloseAfter(form, 5, () => { if (rendered == 0) Kernel.NeedProcessing = true; });
            try { Application.Run(form); }
            finally
            {
                Kernel.Stop();
                Kernel.OnRendering -= onRendering;
                Kernel.NeedProcessing = false;
                Kernel.CQ.ProcessCommands();
            }

            Assert.Equal(1, rendered);
        }
    }
}
