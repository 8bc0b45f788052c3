/*
 * Declares readable data slots, writable inputs that connect to a source slot, and processors that
 * run with a traversal and return a bool.
 */
using Jallador.Base;

namespace Jallador.SceneGraph
{
    public interface IProcessingData<T>
    {
        T Data { get; }
    }

    public interface IProcessingInput<T>
        : IProcessingData<T>
    {
        new T Data { get; set; }

        void Connect(IProcessingData<T> source);
    }

    public interface IDataProcessor
    {
        bool Process(AbstractTraversal t);
    }
}
