/*
 * Tests three HLSL shader source providers: one reads embedded resources, one reads files from a
 * ShaderDebug folder under the working directory and reports changes, and one layers the two.
 * xUnit builds a new instance for each fact, so each fact gets fresh debug files from the
 * constructor and loses them through Dispose. Lookups try the name with the given suffix first and
 * then the plain name, and they return null when neither exists.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Jallador.Rendering.Hlsl;
using Jallador.Runtime;
using Xunit;

namespace Jallador.Tests
{
    public class ShaderTests : IDisposable
    {
        /// <summary>
        /// Shared by every fact; the constructor and Dispose create and delete this folder.
        /// </summary>
        static readonly string s_debugDir = Path.Combine(WorkDir.Name, "ShaderDebug");   // WorkDir.Name: the current directory

        public ShaderTests()
        {
            Directory.CreateDirectory(s_debugDir);
            File.WriteAllText(Path.Combine(s_debugDir, "Sky_DX10.fx"), "sky 10");
            File.WriteAllText(Path.Combine(s_debugDir, "Sky.fx"), "sky");
            File.WriteAllText(Path.Combine(s_debugDir, "Ground.fx"), "ground");
        }

        public void Dispose()
        {
            Directory.Delete(s_debugDir, true);
        }

        [Fact]
        public void EmbeddedProviderTriesNameWithSuffixThenName()
        {
            // Reads through reflection every string property of the assembly's Resources class,
            // the store the embedded provider takes its text from.
            var resources = typeof(HlslShaderSourceProvider).Assembly.GetType("Jallador.Rendering.Hlsl.Properties.Resources")
                .GetProperties(BindingFlags.Static | BindingFlags.NonPublic).Where(p => p.PropertyType == typeof(string)).ToArray();
            Assert.Equal(67, resources.Length);
            Assert.All(resources, p => Assert.Equal("", p.GetValue(null)));   // blank placeholders

            var provider = new HlslShaderSourceProvider("_DX10");
            Assert.Equal("", provider.SourceFromName("BalloonSurface"));   // no BalloonSurface_DX10: the plain name
            // An unknown name gives null, which is different from the empty string of a known one.
            Assert.Null(provider.SourceFromName("NoSuchShader"));
            Assert.Equal("", new HlslShaderSourceProvider().SourceFromName("BlackSurface"));
        }

        [Fact]
        public void DebugProviderReadsTheShaderDebugFolderAndReportsChanges()
        {
            var changed = new BlockingQueue();
            var provider = new HlslDebugShaderSourceProvider("_DX10", changed.Add);
            // The _DX10 file wins over the plain Sky.fx; Ground has no suffixed file, so the plain
            // one is read.
            Assert.Equal("sky 10", provider.SourceFromName("Sky"));
            Assert.Equal("ground", provider.SourceFromName("Ground"));
            Assert.Null(provider.SourceFromName("NoSuchShader"));

            File.AppendAllText(Path.Combine(s_debugDir, "Sky_DX10.fx"), " changed");
            // The change callback gets the bare shader name, without the suffix or the extension.
            Assert.Equal("Sky", changed.Take());
            // The provider returns the new file contents after the change.
            Assert.Equal("sky 10 changed", provider.SourceFromName("Sky"));
        }

        [Fact]
        public void LayeredProviderGivesEmbeddedTextAndBothProviders()
        {
            // The callback is ignored here; the fact checks only the text each layer returns.
            var provider = new LayeredHlslShaderSourceProvider("_DX10", name => { });
            Assert.Equal("", provider.SourceFromName("BlackSurface"));
            Assert.Equal("sky 10", provider.DebugSourceProvider.SourceFromName("Sky"));
            Assert.Equal("", provider.EmbeddedSourceProvider.SourceFromName("BalloonSurface"));
        }

        class BlockingQueue
        {
            private System.Collections.Concurrent.BlockingCollection<string> m_items = new System.Collections.Concurrent.BlockingCollection<string>();
            public void Add(string name) { m_items.Add(name); }
            /// <summary>
            /// Waits at most ten seconds for a reported name and fails the fact if none arrives.
            /// </summary>
            public string Take() { string name; Assert.True(m_items.TryTake(out name, 10000)); return name; }
        }
    }
}
