/*
 * Stores the world rule on the traversal state's scope stack and reads it back from the active
 * scope, both under one shared World symbol.
 */
using Jallador.Runtime;

namespace Jallador.SceneGraph
{
    public static class TraversalWorldRuleExtensions
    {
        private static Symbol s_worldSymbol = Symbol.Create("World");

        public static WorldRule World(this AbstractTraversal traversal)
        {
            return traversal.GetActiveScope<WorldRule>(s_worldSymbol);
        }

        public static void SetWorld(this TraversalState state, WorldRule worldRule)
        {
            state.ScopeStackPush(s_worldSymbol, worldRule);
        }
    }
}
