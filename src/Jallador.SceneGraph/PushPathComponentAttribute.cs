/*
 * Single-child node that names a path segment: its Value is pushed onto the traversal path while
 * the child is visited.
 */
using System;
using Jallador.Algodat;
using Jallador.Runtime;

namespace Jallador.SceneGraph
{
    [Obsolete]
    public class PushPathComponentAttribute : Attribute<string>, ITraversable
    {
        public PushPathComponentAttribute(string name, ISg child)
            : base(name, child)
        {
        }



        #region ITraversable Members

        public new TResult Traverse<TInterface, TTraversal, TResult>(
            TTraversal traversal, Func<TInterface, TTraversal, TResult> fun)
            where TInterface : class
            where TTraversal : GenericTraversal<TInterface, TTraversal, TResult>
        {
            traversal.PushPathComponent(Value);

            TResult rt;

            if (m_child != null)
                rt = m_child.Traverse(traversal, fun);
            else
                rt = traversal.DefaultResult();

            // Popping after the child restores the path, so siblings do not see this segment. A
            // childless node still pushes and pops, and returns the default result.
            traversal.PopPathComponent();

            return rt;
        }

        #endregion
    }
}
