using Jallador.Algodat;
using System;
using Jallador.Runtime;

namespace Jallador.SceneGraph
{
	/// <summary>
	/// Without AttributeUsage, this may decorate any target, only once per target, and is inherited
	/// by derived classes.
	/// </summary>
	public class RuleAttribute : System.Attribute
    {
        private Type m_instanceType;

        /// <summary>
        /// The InstanceType for which the decorated class wants to get rendered
        /// using an Identifier property...
        /// </summary>
        public Type InstanceType {
            get { return m_instanceType; }
        }

        #region Constructors

        public RuleAttribute(Type instanceType)
        {
            m_instanceType = instanceType;
        }

        #endregion
    }
}
