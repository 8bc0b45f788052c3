/*
 * Holds stencil test settings as public fields and exposes each of them to field coding under a
 * fixed numeric id and name.
 */
using Jallador.Runtime;
using System;
using System.Collections.Generic;

namespace Jallador.Rendering
{
    [RegisterTypeInfo]
    public class StencilTestMode : IFieldCodeable
    {
        public StencilTestMode()
        {
        }

        #region IFieldCodeable Members

        /// <summary>
        /// The ids 0 to 5 and the names pair each coded entry with its field, so renumbering or
        /// renaming them changes how coded data maps back to these fields.
        /// </summary>
        public IEnumerable<FieldCoder> GetFieldCoders()
        {
            yield return new FieldCoder(0, "Enabled", (c, o) => c.Code(ref ((StencilTestMode)o).Enabled));
            yield return new FieldCoder(1, "Func", (c, o) => c.Code(ref ((StencilTestMode)o).Func));
            yield return new FieldCoder(2, "ZFail", (c, o) => c.Code(ref ((StencilTestMode)o).ZFail));
            yield return new FieldCoder(3, "Fail", (c, o) => c.Code(ref ((StencilTestMode)o).Fail));
            yield return new FieldCoder(4, "Pass", (c, o) => c.Code(ref ((StencilTestMode)o).Pass));
            yield return new FieldCoder(5, "Ref",    (c, o) => c.Code(ref ((StencilTestMode)o).Ref));
        }

        #endregion
        #region Fields

        //stencilFunc is always on default
        public Jallador.Rendering.Compare Func = Jallador.Rendering.Compare.Always;
        /// <summary>
        /// Left at the enum's default value, zero, unless they are assigned.
        /// </summary>
        public Jallador.Rendering.StencilOperation ZFail, Fail, Pass;

        #endregion
        #region Members

        
        /// <summary>
        /// Defaults to false, so the stencil test is off and Ref is 0 on a new instance.
        /// </summary>
        public bool Enabled;
        public int Ref;

        #endregion
    }
}
