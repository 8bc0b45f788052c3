/*
 * Contract for nodes taking both a render and a prepare-render traversal.
 */
namespace Jallador.SceneGraph
{
    public interface IRenderable
    {
        bool Render(RenderTraversal traversal);
        bool PrepareRender(PrepareRenderTraversal traversal);
    }
}
