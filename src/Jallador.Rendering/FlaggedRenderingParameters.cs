/*
 * Defines two serializable render-state records, one for the alpha test and one for blending, that
 * can be toggled on and off through an Enabled flag. Each one describes its fields to the
 * field-coding runtime as numbered, named FieldCoder entries. Each entry's lambda casts the object
 * back to its concrete type and passes one field by reference, so the same list can serve both
 * reading and writing. BlendMode also defines value equality over all of its settings.
 */
using Jallador.Runtime;
using System;
using System.Collections.Generic;

namespace Jallador.Rendering
{
    [RegisterTypeInfo]
    public class AlphaTestMode : IFieldCodeable
    {
        /// <summary>
        /// Determines whether the alpha test is enabled if you feel you need to have multiple alpha
        /// test modes for the same camera/scene. 
        /// </summary>
        public bool Enabled;

        /// <summary>
        /// The defaults are Compare.Always with a reference alpha of 0, and Enabled is false until
        /// it is set.
        /// </summary>
        public Compare AlphaFunction = Compare.Always;

        public double ReferenceAlpha;

        public AlphaTestMode()
        {
        }

        public AlphaTestMode(bool enabled)
        {
            Enabled = enabled;
        }

        /// <summary>
        /// The coder numbers and names, not the declaration order, identify each field. Here
        /// Enabled is coded last even though it is declared first.
        /// </summary>
        public IEnumerable<FieldCoder> GetFieldCoders()
        {
            yield return new FieldCoder(0, "AlphaFunction", (c, o) => c.Code(ref (((AlphaTestMode)o).AlphaFunction)));
            yield return new FieldCoder(1, "ReferenceAlpha", (c, o) => c.Code(ref (((AlphaTestMode)o).ReferenceAlpha)));
            yield return new FieldCoder(2, "Enabled", (c, o) => c.Code(ref (((AlphaTestMode)o).Enabled)));
        }
    }

    [RegisterTypeInfo]
    public class BlendMode : IFieldCodeable
    {
        public bool Enabled;

        /// <summary>
        /// The defaults describe conventional alpha blending: source times its alpha plus
        /// destination times one minus that alpha, with the same factors and operation for the
        /// alpha channel.
        /// </summary>
        public BlendOption SourceBlend = BlendOption.SourceAlpha;

        public BlendOption DestinationBlend = BlendOption.InvSourceAlpha;

        public BlendOperation BlendOperation = BlendOperation.Add;
        
        public BlendOption SourceBlendAlpha = BlendOption.SourceAlpha;

        public BlendOption DestinationBlendAlpha = BlendOption.InvSourceAlpha;

        public BlendOperation BlendOperationAlpha = BlendOperation.Add;

        public BlendMode()
        {
        }

        public BlendMode(bool enabled)
        {
            Enabled = enabled;
        }

        #region equals

        /// <summary>
        /// Two modes are equal only when all seven settings match. A null argument or an object of
        /// another type gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            BlendMode o = obj as BlendMode;
            if (o == null) return false;
            return Enabled == o.Enabled && SourceBlend == o.SourceBlend && DestinationBlend == o.DestinationBlend && BlendOperation == o.BlendOperation && SourceBlendAlpha == o.SourceBlendAlpha && DestinationBlendAlpha == o.DestinationBlendAlpha && BlendOperationAlpha == o.BlendOperationAlpha;
        }
        /// <summary>
        /// Combines the same seven settings that Equals compares, so equal modes always produce
        /// equal hash codes.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(Enabled.GetHashCode(), SourceBlend.GetHashCode(), DestinationBlend.GetHashCode(), BlendOperation.GetHashCode(), SourceBlendAlpha.GetHashCode(), DestinationBlendAlpha.GetHashCode(), BlendOperationAlpha.GetHashCode());
        }

        #endregion

        /// <summary>
        /// The coder names are abbreviations ("Src", "Dest", "SrcAlpha", "DestAlpha") rather than
        /// the field names. Changing them or their numbers affects how data stored with them is
        /// matched.
        /// </summary>
        public IEnumerable<FieldCoder> GetFieldCoders()
        {
            yield return new FieldCoder(0, "Src", (c, o) => c.Code(ref (((BlendMode)o).SourceBlend)));
            yield return new FieldCoder(1, "Dest", (c, o) => c.Code(ref (((BlendMode)o).DestinationBlend)));
            yield return new FieldCoder(2, "Enabled", (c, o) => c.Code(ref (((BlendMode)o).Enabled)));
            yield return new FieldCoder(3, "BlendOperation", (c, o) => c.Code(ref (((BlendMode)o).BlendOperation)));
            yield return new FieldCoder(4, "SrcAlpha", (c, o) => c.Code(ref (((BlendMode)o).SourceBlendAlpha)));
            yield return new FieldCoder(5, "DestAlpha", (c, o) => c.Code(ref (((BlendMode)o).DestinationBlendAlpha)));
            yield return new FieldCoder(6, "BlendOperationAlpha", (c, o) => c.Code(ref (((BlendMode)o).BlendOperationAlpha)));
        }
    }
}
