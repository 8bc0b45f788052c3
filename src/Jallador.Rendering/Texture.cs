namespace Jallador.Rendering
{
    /// <summary>
    /// Texture data handed to the renderer.
    /// </summary>
    public class Texture
    {
    }

    /// <summary>
    /// A texture without data.
    /// </summary>
    public class EmptyTexture : Texture
    {
    }

    /// <summary>
    /// The textures of a draw call.
    /// </summary>
    public class TexturesMap
    {
    }

    /// <summary>
    /// The texture coordinates of a draw call.
    /// </summary>
    public class CoordinatesMap
    {
    }
}
