/*
 * A rule that only carries a time value for the world scope. It needs no setup per path and
 * reports success on dispose-and-remove.
 */
using Jallador.Runtime;
using Jallador.Math;
using Jallador.Rendering;

namespace Jallador.SceneGraph
{
    public class WorldRule : IRule
    {
        public Value<double> Time;

        public WorldRule(Value<double> time)
        {
            this.Time = time;
        }

        #region IRule Members

        public void InitForPath(AbstractTraversal traversal)
        {
        }

        /// <summary>
        /// Choosing a next node through this rule is not supported: the call always throws.
        /// </summary>
        public ISg SetParameters(AbstractTraversal traversal)
        {
            throw new System.InvalidOperationException("the world rule is activated in the constructor of the traversal");
        }

        public bool DisposeAndRemove(DisposeAndRemoveTraversal t)
        {
            return true;
        }

        #endregion
    }
}
