/*
 * Leaf nodes for the scene graph: one that performs a list of actions on the traversal, a shared
 * empty leaf, an attribute that reports no sub-nodes, and one that continues the traversal at the
 * traversal's root.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jallador.SceneGraph
{
    using Jallador.Algodat;
    using Jallador.Rendering;
    using Jallador.Runtime;

    #region ActionLeaf

    public class ActionLeaf : AbstractLeaf, ITraversable
    {
        public ILeafAction[] LeafActionArray;

        public ActionLeaf(IEnumerable<ILeafAction> leafActions)
        {
            // ToArray copies the sequence once, so later changes to it are not seen.
            LeafActionArray = leafActions.ToArray<ILeafAction>();
        }

        #region ITraversable Members

        public TResult Traverse<TInterface, TTraversal, TResult>(TTraversal traversal, Func<TInterface, TTraversal, TResult> fun)
            where TInterface : class
            where TTraversal : GenericTraversal<TInterface, TTraversal, TResult>
        {
            // Actions are performed in array order and the callback is never invoked; the result
            // is always the traversal's default.
            for (int i = 0; i < LeafActionArray.Length; i++)
                LeafActionArray[i].Perform(traversal);
            return traversal.DefaultResult();
        }

        #endregion
    }

    #endregion

    #region EmptyLeaf

    public class EmptyLeaf : AbstractLeaf, IFieldCodeable
    {
        #region Constructors

        private EmptyLeaf() { }

        /// <summary>
        /// The one shared instance; the private constructor keeps other instances from being made
        /// outside this class.
        /// </summary>
        private static EmptyLeaf s_singleton = new EmptyLeaf();

        public static EmptyLeaf Singleton
        {
            get
            {
                return s_singleton;
            }
        }

        [Execute]
        public static void ExecuteOnStartup()
        {
            // Registers EmptyLeaf with a construction function that returns the singleton.
            TypeInfo.Add(new TypeInfo(typeof(EmptyLeaf),
                    TypeInfo.Option.ConstructWithCode,
                    () => Singleton
                    ));
        }
        #endregion

        #region IFieldCodeable Members

        /// <summary>
        /// Codes no fields, since the leaf has no state of its own.
        /// </summary>
        public IEnumerable<FieldCoder> GetFieldCoders()
        {
            yield break;
        }

        #endregion
    }

    #endregion

    #region HalfLeaf

    public class HalfLeaf : AbstractAttribute, INode
    {
        public HalfLeaf(ISg child)
            : base(child)
        {
        }

        /// <summary>
        /// Reading SubNode always throws; SubNodes is empty.
        /// </summary>
        public INode SubNode { get { throw new InvalidOperationException(); } }

        public IEnumerable<INode> SubNodes { get { yield break; } }
    }

    #endregion
    
    #region RootLeaf

    public class RootLeaf : AbstractLeaf, ITraversable
    {
        #region ITraversable Members

        public TResult Traverse<TInterface, TTraversal, TResult>(TTraversal traversal, Func<TInterface, TTraversal, TResult> fun)
            where TInterface : class
            where TTraversal : GenericTraversal<TInterface, TTraversal, TResult>
        {
            // Restarts the traversal at traversal.Root; with no root, the default result is
            // returned.
            ISg root = traversal.Root;
            if (root != null)
                return root.Traverse(traversal, fun);
            return traversal.DefaultResult();
        }

        #endregion
    }

    #endregion
}
