/*
 * Splits a packed ShaderSemantic value into its parts by masking. The index is masked and then
 * shifted down by 16 bits, and the per-instance flag is tested as a single bit.
 */
namespace Jallador.Rendering
{
    public static class ShaderSematicHelpers
    {
        public static int ExtractIndex(ShaderSemantic s)
        {
            // The cast binds before the shift, so the masked value is converted to int and then
            // shifted right by 16.
            return (int)(s & ShaderSemantic.IndexMask) >> 16;
        }

        public static ShaderSemantic ExtractBaseSemantic(ShaderSemantic s)
        {
            return s & ShaderSemantic.BaseMask;
        }

        public static ShaderSemantic ExtractSemantic(ShaderSemantic s)
        {
            return s & ShaderSemantic.SemanticMask;
        }

        public static bool IsPerInstance(ShaderSemantic s)
        {
            return (s & ShaderSemantic.PerInstance) != 0;
        }
    }
}
