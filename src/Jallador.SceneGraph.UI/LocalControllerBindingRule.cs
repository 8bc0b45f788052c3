namespace Jallador.SceneGraph.UI
{
    // TEMPORARY until 007 lands
    [Rule(typeof(LocalControllerBinding))]
    public class LocalControllerBindingRule : IRule
    {
        public LocalControllerBindingRule(LocalControllerBinding instance, AbstractTraversal traversal) { }
        public void InitForPath(AbstractTraversal t) { }
        public ISg SetParameters(AbstractTraversal t) { return EmptyLeaf.Singleton; }
        public bool DisposeAndRemove(DisposeAndRemoveTraversal t) { return true; }
    }
}
