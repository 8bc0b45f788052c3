/*
 * Names the shader file extension and the debug folder that the debug provider builds its paths
 * from.
 */
namespace Jallador.Rendering.Hlsl
{
    public static class Property
    {
        public const string Extension = ".fx";
        public const string ShaderDebugDir = "ShaderDebug";
    }
}
