using System.Collections.Generic;
using System.Linq;
using Jallador.Algodat;

namespace Jallador.SceneGraph
{
    /// <summary>
    /// The description of one field of an instance spec (name, label, type, UI control); entries
    /// it does not hold come from the parent field spec.
    /// </summary>
    public class FieldSpec : InheritedDictionary<string, object>, ISpec
    {
        public FieldSpec(InstanceSpec owner)
            : this(owner, null)
        { }

        public FieldSpec(InstanceSpec owner, FieldSpec parent)
            : base(parent)
        { }

        public string Name { get { return Get<string>("Name"); } set { this["Name"] = value; } }

        public string UILabel { get { return Get<string>("UILabel"); } set { this["UILabel"] = value; } }

        public string TypeName { get { return Get<string>("TypeName"); } set { this["TypeName"] = value; } }

        public IEnumerable<string> ValidateAndRepair(Instance instance, IEnumerable<string> changedFields)
        {
            return Enumerable.Empty<string>();
        }
    }
}
