/*
 * Single-child node carrying one public value of type T. Serialization emits the child coder from
 * AbstractAttribute and then one for Value.
 */
using System;
using System.Collections.Generic;

using Jallador.Algodat;
using Jallador.Runtime;

namespace Jallador.SceneGraph
{
    [Obsolete]
    public class Attribute<T> : AbstractAttribute, IFieldCodeable
    {
        public T Value;

        public Attribute()
            : base()
        { }

        public Attribute(T value, ISg child)
            : base(child)
        {
            this.Value = value;
        }
        #region IFieldCodeable Members

        /// <summary>
        /// Listing IFieldCodeable again makes interface calls reach this method instead of the
        /// hidden base one.
        /// </summary>
        public new IEnumerable<FieldCoder> GetFieldCoders()
        {
            foreach (FieldCoder fc in base.GetFieldCoders())
                yield return fc;

            yield return new FieldCoder(0, "Value", (c, o) => c.Code(ref (o as Attribute<T>).Value));
        }

        #endregion
    }
}
