using Jallador.Runtime;

namespace Jallador.Rendering
{
    /// <summary>
    /// A light: directional, point or spot.
    /// </summary>
    public interface ILightSource
    {
        LightSourceType LightSourceType { get; }
        Symbol Name { get; }
        SymbolDict<object> UserValues { get; set; }
    }
}
