/*
 * Base for scene-graph nodes that wrap one child sub-graph. It exposes that child as both ISg and
 * INode. A traversal is either handed to the callback or passed on to the child. It also supplies
 * the field coder that serializes the child reference.
 */
using System;
using System.Collections.Generic;

using Jallador.Algodat;
using Jallador.Runtime;

namespace Jallador.SceneGraph
{
    [Obsolete]
    public abstract class AbstractAttribute : ISg
    {
        protected ISg m_child;

        public AbstractAttribute()
        {
            this.m_child = null;
        }

        public AbstractAttribute(INode subNode)
        {
            // The cast throws InvalidCastException when subNode is non-null and not an ISg. The
            // SubNode setter below applies the same cast.
            this.m_child = (ISg)subNode;
        }

        public AbstractAttribute(ISg subNode)
        {
            this.m_child = subNode;
        }

        public ISg Child
        {
            get { return m_child; }
            set { m_child = value; }
        }

        #region INode Members

        public IEnumerable<INode> SubNodes
        {
            get
            {
                INode rc = SubNode;
                if (rc != null) yield return rc;
            }
        }

        public INode SubNode
        {
            get { return m_child; }
            set { m_child = (ISg)value; }
        }

        #endregion

        #region ITraversable Members

        public TResult Traverse<TInterface, TTraversal, TResult>(
            TTraversal traversal, Func<TInterface, TTraversal, TResult> fun)
            where TInterface : class
            where TTraversal : GenericTraversal<TInterface, TTraversal, TResult>
        {
            // A node that implements the traversal's interface is handed to fun and its child is
            // not visited here, so descending is up to the callback. Otherwise the call passes
            // through to the child, and a childless node yields the default result.
            var a = this as TInterface;
            if (a != null) return fun(a, traversal);
            if (m_child != null) return m_child.Traverse(traversal, fun);
            return traversal.DefaultResult();
        }

        #endregion

        #region IFieldCodeable Members

        public IEnumerable<FieldCoder> GetFieldCoders()
        {
            int i = 0;

            yield return new FieldCoder(i++, "Child",
                (c, o) 
                    => c.Code(ref (o as AbstractAttribute).m_child)
            );
        }

        #endregion
    }
}
