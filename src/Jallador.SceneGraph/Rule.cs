using Jallador.Runtime;

namespace Jallador.SceneGraph
{
    /// <summary>
    /// Rule is a pair of a rule creator and the parameters passed to it.
    /// </summary>
    public struct Rule
    {
        public RuleCreator Creator;

        /// <summary>
        /// Called with no extra arguments, this is an empty array; an explicit null argument leaves
        /// it null.
        /// </summary>
        public object[] Parameters;

        #region Constructors

        public Rule(RuleCreator creator, params object[] parameters)
        {
            Creator = creator;
            Parameters = parameters;
        }

        #endregion
    }
}
