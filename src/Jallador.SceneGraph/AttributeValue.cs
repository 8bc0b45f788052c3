/*
 * Standalone holder for one value of type T. Its only serialized field is Value; it has no child
 * and takes no part in traversal.
 */
using System;
using System.Collections.Generic;

using Jallador.Runtime;

namespace Jallador.SceneGraph
{
    [Obsolete]
    public class AttributeValue<T> : IFieldCodeable
    {
        public T Value;

        #region IFieldCodeable Members

        public IEnumerable<FieldCoder> GetFieldCoders()
        {
            return new[] { new FieldCoder(0, "Value",
                 delegate(ICoder c, object o)
                 {
                     c.Code(ref (o as AttributeValue<T>).Value);
                 }
            ) };
        }

        #endregion
    }
}
