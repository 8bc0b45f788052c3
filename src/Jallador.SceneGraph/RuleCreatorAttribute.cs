/*
 * Marker for the method RuleMap's static constructor turns into a rule's creator delegate.
 */
using Jallador.Algodat;
using System;
using Jallador.Runtime;

namespace Jallador.SceneGraph
{
    public class RuleCreatorAttribute : System.Attribute
    {
        #region Constructor

        public RuleCreatorAttribute()
        {
        }
        #endregion
    }
}
