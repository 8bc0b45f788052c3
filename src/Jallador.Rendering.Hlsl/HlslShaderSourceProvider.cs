/*
 * Looks up shader source in the assembly's embedded string resources. It tries the name plus the
 * suffix first, then the bare name, and returns null if neither key exists. With the parameterless
 * constructor the suffix is null, so both lookups use the same key.
 */
using System.Text;
using Jallador.Rendering.Hlsl.Properties;
using Jallador.Runtime;

namespace Jallador.Rendering.Hlsl
{
    public class HlslShaderSourceProvider : IShaderSourceProvider
    {
        private readonly string m_suffix;

        public HlslShaderSourceProvider(string suffix)
        {
            m_suffix = suffix;
        }
        public HlslShaderSourceProvider()
        {
        }

        public string SourceFromName(string shaderName)
        {
            var source = string.Empty;
            if (TrySourceFromName(shaderName + m_suffix, out source))
            {
                return source;
            }
            if (TrySourceFromName(shaderName, out source))
            {
                return source;
            }
            return null;
        }

        private bool TrySourceFromName(string shaderName, out string source)
        {
            // `ResourceManager.GetString` yields null for a missing key, which is what the bool
            // result reports.
            source = Properties.Resources.ResourceManager.GetString(shaderName);
            return source != null;
        }
    }
}
