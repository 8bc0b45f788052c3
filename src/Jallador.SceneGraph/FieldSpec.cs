using System;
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

        /// <summary>The smallest value, NaN when unset.</summary>
        public double Minimum { get { return Get("Minimum", double.NaN); } set { this["Minimum"] = value; } }

        /// <summary>The largest value, NaN when unset.</summary>
        public double Maximum { get { return Get("Maximum", double.NaN); } set { this["Maximum"] = value; } }

        /// <summary>The step of a numeric control, 1 when unset.</summary>
        public double Step { get { return Get("Step", 1.0); } set { this["Step"] = value; } }

        /// <summary>The decimal places a numeric control shows, 0 when unset.</summary>
        public int DecimalPlaces { get { return Get("DecimalPlaces", 0); } set { this["DecimalPlaces"] = value; } }

        /// <summary>Which elements (x, y, z) a vector control lets the user edit; null for all.</summary>
        public bool[] VectorElementsEnabled { get { return Get<bool[]>("VectorElementsEnabled"); } set { this["VectorElementsEnabled"] = value; } }

        /// <summary>What a button does with each instance it is bound to.</summary>
        public Action<Instance> ClickAction { get { return Get<Action<Instance>>("ClickAction"); } set { this["ClickAction"] = value; } }

        public IEnumerable<string> ValidateAndRepair(Instance instance, IEnumerable<string> changedFields)
        {
            return Enumerable.Empty<string>();
        }
    }
}
