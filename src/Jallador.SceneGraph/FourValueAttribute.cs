/*
 * Single-child node that brackets the traversal of its child with four attribute values. Each
 * value is pushed onto the traversal before the child is visited and popped afterwards in reverse
 * order. Each pop may rewrite the result coming back up. Serialization adds the four values after
 * the child.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Jallador.Algodat;
using Jallador.Runtime;

namespace Jallador.SceneGraph
{
    [Obsolete]
    public class FourValueAttribute<TValue0, TValue1, TValue2, TValue3> : AbstractAttribute, ITraversable, IFieldCodeable
    {
        public IAttributeValue<TValue0> AttributeValue0;
        public IAttributeValue<TValue1> AttributeValue1;
        public IAttributeValue<TValue2> AttributeValue2;
        public IAttributeValue<TValue3> AttributeValue3;


        /// <summary>
        /// Leaves all four values null. They must be assigned before Traverse, which dereferences
        /// each of them.
        /// </summary>
        public FourValueAttribute() { }

        public FourValueAttribute(
            IAttributeValue<TValue0> attributeValue0,
            IAttributeValue<TValue1> attributeValue1,
            IAttributeValue<TValue2> attributeValue2,
            IAttributeValue<TValue3> attributeValue3,
            ISg sceneGraph)
            : base(sceneGraph)
        {
            AttributeValue0 = attributeValue0;
            AttributeValue1 = attributeValue1;
            AttributeValue2 = attributeValue2;
            AttributeValue3 = attributeValue3;
        }


        #region ITraversable Members

        /// <summary>
        /// ITraversable is listed again, so interface calls bind here and this node is never handed
        /// to fun itself. A reference typed as AbstractAttribute still reaches the base method.
        /// </summary>
        public new TResult Traverse<TInterface, TTraversal, TResult>(
            TTraversal traversal, Func<TInterface, TTraversal, TResult> fun)
            where TInterface : class
            where TTraversal : GenericTraversal<TInterface, TTraversal, TResult>
        {
            // Each Push returns a value that its own Pop later receives, so the value pushed first
            // is restored last.
            TValue0 a0 = AttributeValue0.Push(traversal);
            TValue1 a1 = AttributeValue1.Push(traversal);
            TValue2 a2 = AttributeValue2.Push(traversal);
            TValue3 a3 = AttributeValue3.Push(traversal);

            TResult rt;

            if (m_child != null)
                rt = m_child.Traverse(traversal, fun);
            else
                rt = traversal.DefaultResult();

            // Pops run 3, 2, 1, 0, the reverse of the pushes. Each one receives the result
            // produced so far, so AttributeValue0 has the final say on what is returned.
            rt = AttributeValue3.Pop(traversal, a3, rt);

            rt = AttributeValue2.Pop(traversal, a2, rt);
            rt = AttributeValue1.Pop(traversal, a1, rt);
            rt = AttributeValue0.Pop(traversal, a0, rt);

            return rt;
        }

        #endregion

        #region IFieldCodeable Members

        public new IEnumerable<FieldCoder> GetFieldCoders()
        {
            return base.GetFieldCoders().Base()
                .Concat(new[] {
                    new FieldCoder(0, "AttributeValue0",
                    (c,o) 
                        => c.Code(ref (o as FourValueAttribute<TValue0, TValue1, TValue2, TValue3>).AttributeValue0)),

                    new FieldCoder(1, "AttributeValue1",
                    (c,o) 
                        => c.Code(ref (o as FourValueAttribute<TValue0, TValue1, TValue2, TValue3>).AttributeValue1)),

                    new FieldCoder(2, "AttributeValue2",
                    (c,o) 
                        => c.Code(ref (o as FourValueAttribute<TValue0, TValue1, TValue2, TValue3>).AttributeValue2)),

                    new FieldCoder(3, "AttributeValue3",
                    (c,o) 
                        => c.Code(ref (o as FourValueAttribute<TValue0, TValue1, TValue2, TValue3>).AttributeValue3))
                });
        }

        #endregion
    }
}
