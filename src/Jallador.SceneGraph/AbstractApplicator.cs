/*
 * Scene-graph node that holds two sub-graphs: the child it inherits from AbstractAttribute and a
 * second one stored as its attribute. It widens the base class's child-only enumeration and
 * serialization so that both references are visited and coded.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Jallador.Algodat;
using Jallador.Runtime;

namespace Jallador.SceneGraph
{
    [Obsolete]
    public abstract class AbstractApplicator : AbstractAttribute, INode, IFieldCodeable
    {
        protected ISg m_attribute;

        public AbstractApplicator()
        {
            m_attribute = null;
        }

        public AbstractApplicator(ISg node, ISg attribute)
            : base(node)
        {
            m_attribute = attribute;
        }

        public ISg Attribute
        {
            get { return m_attribute; }
            set { m_attribute = value; }
        }

        #region INode Members

        /// <summary>
        /// The class lists INode again, so calls through that interface bind here. They yield the
        /// child first and then the attribute, skipping nulls. A reference typed as
        /// AbstractAttribute still sees only the child.
        /// </summary>
        public new IEnumerable<INode> SubNodes
        {
            get
            {
                INode sg = m_child;
                if (sg != null) yield return sg;

                INode a = m_attribute;
                if (a != null) yield return a;
            }
        }

        #endregion

        #region IFieldCodeable Members

        public new IEnumerable<FieldCoder> GetFieldCoders()
        {
            return base.GetFieldCoders().Base()
                .Concat(new[] { new FieldCoder(0, "Attribute",
                    (c, o) 
                        => c.Code(ref (o as AbstractApplicator).m_attribute) 
                    ) }
                );
        }

        #endregion
    }
}
