using System.Collections.Generic;

namespace Jallador.Runtime
{
    /// <summary>
    /// Writes or reads values; a writing coder reads the referenced value, a reading coder sets it.
    /// </summary>
    public interface ICoder
    {
        void Code<T>(ref T value);
        void Code<T>(ref List<T> value);
    }
}
