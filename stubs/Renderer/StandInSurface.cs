// Stand-in for a compiled Direct3D effect: one pass, no parameters; it tracks only binding.
using System;
using System.Collections.Generic;
using Jallador.Runtime;

namespace Jallador.Rendering.StandIn
{
    public class StandInSurface : ISurface
    {
        private bool m_bound;

        public string Identifier { get { throw new NotSupportedException(); } }

        public Symbol IdentifierAsSymbol { get { throw new NotSupportedException(); } }

        public string Name { get { throw new NotSupportedException(); } }

        public int Passes { get { return 1; } }

        public List<ISurfaceParamUniform> UniformParameters { get { throw new NotSupportedException(); } }

        public ISurfaceParamUniform GetUniformParameter(string semantic) { throw new NotSupportedException(); }

        public List<ISurfaceParamVarying> VaryingParameters(int pass) { throw new NotSupportedException(); }

        public ISurfaceParamVarying GetVaryingParameter(string semantic, int pass) { throw new NotSupportedException(); }

        public void Bind() { m_bound = true; }

        public void Unbind() { m_bound = false; }

        public void BeginPass(int pass, RenderTargetsMap renderTargets)
        {
            if (!m_bound || pass != 0) throw new InvalidOperationException("pass " + pass + " of an unbound or one-pass surface");
        }

        public void EndPass() { }

        public ISurface CurrentlyBound { get { throw new NotSupportedException(); } }

        public ISurfaceGroup Parent { get { throw new NotSupportedException(); } }

        public void Dispose() { }
    }
}
