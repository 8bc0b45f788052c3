/*
 * Adds an extension that fetches an IRenderTarget from an EnvironmentMap, keyed by the form name
 * and control name joined with no separator.
 */
using Jallador.Algodat;
using Jallador.SceneGraph;
using Jallador.Rendering;

namespace Jallador.Rendering
{
    public static class RenderControlBindingExtensions
    {
        public static IRenderTarget GetRenderControl(this EnvironmentMap environmentMap, string formName, string controlName)
        {
            // For form "Main" and control "View" the key is "MainView", the same string that
            // RenderControlBinding.TaskName falls back to.
            return environmentMap.Get<IRenderTarget>(formName + controlName);
        }
    }
}
