/*
 * Contract that validates and repairs an instance given changed field names, returning strings.
 */
using System.Collections.Generic;

namespace Jallador.SceneGraph
{
    public interface ISpec
    {
        IEnumerable<string> ValidateAndRepair(Instance instance, IEnumerable<string> changedFields);
    }
}
