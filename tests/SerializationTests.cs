/*
 * Checks that values saved through Storage or the binary coders load back with equal contents.
 * Render state objects and shader sources go through a helper that saves to a temp file and loads
 * it again; ListSelection goes through a MemoryStream. A dictionary with a shared object checks
 * reference sharing, asynchronous completion on another thread, and cancellation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Jallador.Control;
using Jallador.Math;
using Jallador.Rendering;
using Jallador.Runtime;
using Xunit;

namespace Jallador.Tests
{
    public class SerializationTests
    {
        /// <summary>Saves the value to an existing temp file (so the save replaces it) and loads it back.</summary>
        static T Stored<T>(T value)
        {
            // GetTempFileName creates an empty file; the finally block removes it even when saving
            // or loading throws.
            var file = Path.GetTempFileName();
            try
            {
                Storage.Save(value, file);
                return Load.As<T>(file);
            }
            finally { File.Delete(file); }
        }

        [Fact]
        public void RenderStatesSurviveStorage()
        {
            var alpha = Stored(new AlphaTestMode(true) { AlphaFunction = Compare.LessEqual, ReferenceAlpha = 0.25 });
            Assert.True(alpha.Enabled);
            Assert.Equal(Compare.LessEqual, alpha.AlphaFunction);
            Assert.Equal(0.25, alpha.ReferenceAlpha);

            var blend = new BlendMode(true) { DestinationBlend = BlendOption.SourceAlpha };
            // This comparison relies on BlendMode's own equality covering all of its fields.
            Assert.Equal(blend, Stored(blend));

            var depth = Stored(new DepthTestMode { DepthWriteEnabled = false, Compare = Compare.Always });
            // DepthTestEnabled was never set here; the value it has after construction must
            // survive the round trip.
            Assert.True(depth.DepthTestEnabled);
            Assert.False(depth.DepthWriteEnabled);
            Assert.Equal(Compare.Always, depth.Compare);

            var stencil = Stored(new StencilTestMode { Enabled = true, Func = Compare.LessEqual, ZFail = StencilOperation.Invert,
                                                        Fail = StencilOperation.Zero, Pass = StencilOperation.Replace, Ref = 7 });
            Assert.True(stencil.Enabled);
            Assert.Equal(new object[] { Compare.LessEqual, StencilOperation.Invert, StencilOperation.Zero, StencilOperation.Replace, 7 },
                         new object[] { stencil.Func, stencil.ZFail, stencil.Fail, stencil.Pass, stencil.Ref });

            var shader = Stored(new CustomShaderSource("/shaders/sky.fx", "/shaders/include"));
            Assert.Equal("/shaders/sky.fx", shader.ShaderPath);
            Assert.Equal("/shaders/include", shader.ShaderSourceIncludeBaseDir);
        }

        [Fact]
        public void MultiSelectionRoundTripsThroughTheCoders()
        {
            var selection = new ListSelection<string>("a", "b", "c") { MultiSelection = true };
            selection.SetSelectedItems(new List<string> { "a", "c" });
            var stream = new MemoryStream();
            // Disposing the writer before reading completes the output; the stream is then rewound
            // so the reader starts at the beginning.
            using (var writer = new BinaryWritingCoder(stream)) writer.Code(ref selection);

            stream.Position = 0;
            ListSelection<string> read = null;
            // The reader creates the selection, since the reference starts as null.
            using (var reader = new BinaryReadingCoder(stream)) reader.Code(ref read);
            Assert.Equal(new[] { "a", "b", "c" }, read.Items);
            Assert.True(read.MultiSelection);
            Assert.Equal(new[] { "a", "c" }, read.SelectedItems);
            Assert.Equal(selection.SelectedItem, read.SelectedItem);
            // The generation counter survives the round trip along with the items and the
            // selection.
            Assert.Equal(selection.Generation, read.Generation);
        }

        [Fact]
        public void SharedObjectsStayOneAndAsynchronousSaveFinishesAfterTheWrite()
        {
            var shared = new BlendMode(true);
            var data = new Dictionary<string, object> { { "a", shared }, { "b", new object[] { shared, null, new V3d(1, 2, 3) } } };
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bin");
            bool existed = false;
            int finishedOn = Thread.CurrentThread.ManagedThreadId;
            var done = new ManualResetEvent(false);
            // With WaitMode.Ignore the call returns before the write is done; the callback records
            // whether the file exists by then and which thread it ran on, and the fact waits up to
            // ten seconds for it.
            Storage.Save(data, file, waitMode: WaitMode.Ignore, onFinished: () =>
            {
                existed = File.Exists(file);
                finishedOn = Thread.CurrentThread.ManagedThreadId;
                done.Set();
            });
            Assert.True(done.WaitOne(10000));
            Assert.True(existed);
            Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, finishedOn);

            var read = Load.As<Dictionary<string, object>>(file);
            File.Delete(file);
            var values = (object[])read["b"];
            Assert.IsType<BlendMode>(read["a"]);
            // Both references to the shared BlendMode load as one object.
            Assert.Same(read["a"], values[0]);
            Assert.Null(values[1]);
            Assert.Equal(new V3d(1, 2, 3), values[2]);

            bool cancelledFinished = false;
            // The token is cancelled from the start: the fact expects onFinished to have run by
            // the time Save returns and no file to have been written.
            Storage.Save(data, file, cancellationToken: new CancellationToken(true), onFinished: () => cancelledFinished = true);
            Assert.True(cancelledFinished);
            Assert.False(File.Exists(file));
        }
    }
}
