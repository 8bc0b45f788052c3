/*
 * String keys for resource manager lookups, held as static readonly fields rather than const, so
 * they are read at run time.
 */
namespace Jallador.Rendering
{
    public static class ResourceManagerIdentifiers
    {
        public static readonly string Convertible = "Convertible";
        public static readonly string VertexBuffer = "VertexBuffer";
        public static readonly string IndexBuffer = "IndexBuffer";
        public static readonly string Size = "Size";
        public static readonly string Count = "Count";
    }
}
