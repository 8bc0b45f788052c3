using Jallador.Algodat;
using Jallador.SceneGraph;
using Jallador.Rendering;

namespace Jallador.Rendering
{
    public static class RenderControlBindingExtensions
    {
        public static IRenderTarget GetRenderControl(this EnvironmentMap environmentMap, string formName, string controlName)
        {
            string ___id = formName + controlName;
            return environmentMap.Get<IRenderTarget>(___id);
        }
    }
}
