/*
 * Holds depth-test settings for coding through field coders. By default testing and writing are
 * on, and the comparison is LessEqual. Each FieldCoder pairs an index and a name with a lambda
 * that codes the field by ref on the cast object.
 */
using Jallador.Runtime;

namespace Jallador.Rendering
{
    [RegisterTypeInfo]
    public class DepthTestMode : IFieldCodeable
    {
        public bool DepthTestEnabled = true;
        public bool DepthWriteEnabled = true;
        public Compare Compare = Rendering.Compare.LessEqual;

        public DepthTestMode()
        {
        }

        public System.Collections.Generic.IEnumerable<FieldCoder> GetFieldCoders()
        {
            // The coder sees indices 0 to 2 and these names, which differ from the C# field names.
            return new[]
            {
                new FieldCoder(0, "DepthEnabled", (c,o)=>c.Code(ref ((DepthTestMode)o).DepthTestEnabled)),
                new FieldCoder(1, "DepthWriteMask", (c,o)=>c.Code(ref ((DepthTestMode)o).DepthWriteEnabled)),
                new FieldCoder(2, "Compare", (c,o)=>c.Code(ref ((DepthTestMode)o).Compare))
            };
        }
    }
}
