/*
 * Single-child node that brackets the traversal of its child with one attribute value. The value
 * is pushed before the child is visited and popped afterwards, and the pop may rewrite the child's
 * result. Serialization adds the value after the child.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Jallador.Algodat;
using Jallador.Runtime;

namespace Jallador.SceneGraph
{
    [Obsolete]
    public class OneValueAttribute<TValue> : AbstractAttribute, ITraversable, IFieldCodeable
    {
        public IAttributeValue<TValue> AttributeValue;


        /// <summary>
        /// Leaves AttributeValue null; it must be set before Traverse dereferences it.
        /// </summary>
        public OneValueAttribute() { }

        public OneValueAttribute(IAttributeValue<TValue> attributeValue, ISg sceneGraph)
            : base(sceneGraph)
        {
            this.AttributeValue = attributeValue;
        }


        #region ITraversable Members

        public new TResult Traverse<TInterface, TTraversal, TResult>(
            TTraversal traversal,
            Func<TInterface, TTraversal, TResult> fun
        )
            where TInterface : class
            where TTraversal : GenericTraversal<TInterface, TTraversal, TResult>
        {
            var a0 = AttributeValue.Push(traversal);

            TResult rt;

            if (m_child != null)
                rt = m_child.Traverse(traversal, fun);
            else
                rt = traversal.DefaultResult();

            // Pop receives what Push returned together with the result so far, and its return
            // value becomes this node's result.
            rt = AttributeValue.Pop(traversal, a0, rt);

            return rt;
        }

        #endregion

        #region IFieldCodeable Members

        public new IEnumerable<FieldCoder> GetFieldCoders()
        {
            return base.GetFieldCoders().Base()
                .Concat(new[] { new FieldCoder(0, "AttributeValue",
                    (c, o) 
                        => c.Code(ref (o as OneValueAttribute<TValue>).AttributeValue)) });
        }

        #endregion
    }
}
