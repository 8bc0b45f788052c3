/*
 * Adds an extension that fetches the RenderTask stored in an EnvironmentMap under
 * RenderTask.Identifier.
 */
using Jallador.Algodat;
using Jallador.Rendering;

namespace Jallador.Rendering
{
    public static class EnvironmentMapRenderTaskExtensions
    {
        public static RenderTask GetRenderTask(this EnvironmentMap environmentMap)
        {
            return environmentMap.Get<RenderTask>(RenderTask.Identifier);
        }
    }
}
