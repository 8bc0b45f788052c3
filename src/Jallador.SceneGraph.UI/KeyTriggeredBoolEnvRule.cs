namespace Jallador.SceneGraph.UI
{
    // TEMPORARY until 007 lands
    [Rule(typeof(KeyTriggeredBoolEnv))]
    public class KeyTriggeredBoolEnvRule : IRule
    {
        public KeyTriggeredBoolEnvRule(KeyTriggeredBoolEnv instance, AbstractTraversal traversal) { }
        public void InitForPath(AbstractTraversal t) { }
        public ISg SetParameters(AbstractTraversal t) { return EmptyLeaf.Singleton; }
        public bool DisposeAndRemove(DisposeAndRemoveTraversal t) { return true; }
    }
}
