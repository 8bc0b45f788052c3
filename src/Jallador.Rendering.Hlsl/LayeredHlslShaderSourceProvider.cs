/*
 * Pairs an embedded-resource provider with a debug-folder provider that share one suffix.
 * `SourceFromName` asks only the embedded provider. The debug provider is exposed separately for
 * callers that want on-disk overrides. `Dispose` frees the debug provider's file watcher.
 */
using System;

namespace Jallador.Rendering.Hlsl
{
    public class LayeredHlslShaderSourceProvider : IShaderSourceProvider, IDisposable
    {
        private readonly HlslShaderSourceProvider m_shaderSourceProvider;
        private readonly HlslDebugShaderSourceProvider m_debugSourceProvider;

        public LayeredHlslShaderSourceProvider(string suffix, Action<string> dataModified)
        {
            m_shaderSourceProvider = new HlslShaderSourceProvider(suffix);
            m_debugSourceProvider = new HlslDebugShaderSourceProvider(suffix, dataModified);
        }

        public string SourceFromName(string name)
        {
            // Debug files are not consulted here, even when one exists for this name.
            return m_shaderSourceProvider.SourceFromName(name);
        }

        public IShaderSourceProvider DebugSourceProvider
        {
            get { return m_debugSourceProvider; }
        }

        public IShaderSourceProvider EmbeddedSourceProvider
        {
            get { return m_shaderSourceProvider; }
        }

        public void Dispose()
        {
            m_debugSourceProvider.Dispose();
        }
    }
}
