/*
 * A data slot that can hold a fixed value or be linked to another slot, plus a traversal that
 * calls Process on each reached IDataProcessor.
 */
using System;

using Jallador.Algodat;
using Jallador.Runtime;

namespace Jallador.SceneGraph
{
    public class ProcessingData<T> : IProcessingInput<T>, IProcessingOutput<T>, IProcessingData<T>
    {
        private Func<T> m_getter;

        public ProcessingData()
        {
            m_getter = () => default(T);
        }

        public ProcessingData(T data)
        {
            m_getter = () => data;
        }

        public void Connect(IProcessingData<T> source)
        {
            // Links lazily: every read of Data reads source.Data anew, so chained slots follow the
            // source's current value.
            m_getter = () => source.Data;
        }

        public T Data
        {
            get { return m_getter(); }
            // Assigning a value drops any connection made by Connect.
            set { m_getter = () => value; }
        }
    }

    public class ProcessingTraversal
        : NoTrafoStackTraversal<IDataProcessor, ProcessingTraversal, bool>
    {
        public ProcessingTraversal(TraversalState state)
            : base(state, (it, t) => it.Process(t))
        { }
    }

    public static class ITraversableProcessExtensions
    {
        public static bool Process(this ISg traversable, ProcessingTraversal traversal)
        {
            return traversable.Traverse(traversal, traversal.Fun);
        }

        public static bool Process(this ISg node, TraversalState state)
        {
            return node.Process(new ProcessingTraversal(state));
        }
    }
}
