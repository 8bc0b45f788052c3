namespace Jallador.Rendering
{
    /// <summary>
    /// Properties a renderer is created with (its constructor's argument).
    /// </summary>
    public class RendererInitProperties
    {
    }
}
