/*
 * A group of child nodes. Traverse folds the results of the non-null children in order, starting
 * from the traversal's default result. The children array is coded as one field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jallador.Runtime;

namespace Jallador.SceneGraph
{
    /// <summary>
    /// A node with any number of children, traversed in order.
    /// </summary>
    public class Group : ISg, IFieldCodeable
    {
        private ISg[] m_children;

        public Group(params ISg[] children)
        {
            m_children = children;
        }

        public IEnumerable<INode> SubNodes
        {
            get { return m_children.Where(c => c != null).Cast<INode>(); }
        }

        public TResult Traverse<TInterface, TTraversal, TResult>(TTraversal traversal, Func<TInterface, TTraversal, TResult> fun)
            where TInterface : class
            where TTraversal : GenericTraversal<TInterface, TTraversal, TResult>
        {
            // If the group itself implements the interface, fun takes over and its children are
            // not visited here. Otherwise, for a BoundingBoxTraversal the fold starts at
            // Box3d.Invalid and extends it by each child's box.
            var a = this as TInterface;
            if (a != null) return fun(a, traversal);
            var result = traversal.DefaultResult();
            foreach (var child in m_children)
                if (child != null) result = traversal.CombineResults(result, child.Traverse(traversal, fun));
            return result;
        }

        public IEnumerable<FieldCoder> GetFieldCoders()
        {
            // The array is passed by ref, so the coder can assign a new array when it decodes.
            return new[] { new FieldCoder(0, "Children", (c, o) => c.Code(ref ((Group)o).m_children)) };
        }
    }
}
