/*
 * Bundles the inputs of one render call, namely a vertex geometry object, an attribute index, and
 * arrays of texture and coordinate maps, into one immutable value.
 */
namespace Jallador.Rendering
{
    public struct RenderCallInfo
    {
        /// <summary>
        /// Typed as object, so this struct places no constraint on the geometry kind.
        /// </summary>
        public readonly object VertexGeometry;
        public readonly int AttributeIndex;
        public readonly TexturesMap[] TexturesMapArray;
        public readonly CoordinatesMap[] CoordinatesMapArray;

        public RenderCallInfo(object vertexGeometry, int attributeIndex,
            TexturesMap[] texturesMap, CoordinatesMap[] coordinatesMap)
        {
            VertexGeometry = vertexGeometry;
            AttributeIndex = attributeIndex;
            TexturesMapArray = texturesMap;
            CoordinatesMapArray = coordinatesMap;
        }
    }
}
