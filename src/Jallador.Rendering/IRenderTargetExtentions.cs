/*
 * Packs a render target's width and height into one V2i.
 */
namespace Jallador.Rendering
{
    using Jallador.Math;

    public static class IRenderTargetExtentions
    {
        public static V2i GetSize(this IRenderTarget rt)
        {
            return new V2i(rt.Width, rt.Height);
        }
    }
}
