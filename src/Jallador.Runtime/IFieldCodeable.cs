using System.Collections.Generic;

namespace Jallador.Runtime
{
    /// <summary>
    /// An object that is saved and loaded field by field through its field coders.
    /// </summary>
    public interface IFieldCodeable
    {
        IEnumerable<FieldCoder> GetFieldCoders();
    }
}
