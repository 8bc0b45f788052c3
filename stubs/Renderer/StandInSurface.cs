// Stand-in for a compiled Direct3D effect: one pass, no parameters; it tracks only binding.
using System;
using System.Collections.Generic;
using Jallador.Runtime;

namespace Jallador.Rendering.StandIn
{
    public class StandInSurface : ISurface
    {
        private string m_identifier;
        private ISurface m_bound;

        public StandInSurface(string identifier)
        {
            m_identifier = identifier;
        }

        public string Identifier { get { return m_identifier; } }

        public Symbol IdentifierAsSymbol { get { return Symbol.Create(m_identifier); } }

        public string Name { get { return m_identifier; } }

        public int Passes { get { return 1; } }

        public List<ISurfaceParamUniform> UniformParameters { get { return new List<ISurfaceParamUniform>(); } }

        public ISurfaceParamUniform GetUniformParameter(string semantic) { throw new NotSupportedException(); }

        public List<ISurfaceParamVarying> VaryingParameters(int pass) { return new List<ISurfaceParamVarying>(); }

        public ISurfaceParamVarying GetVaryingParameter(string semantic, int pass) { throw new NotSupportedException(); }

        public void Bind() { m_bound = this; }

        public void Unbind() { m_bound = null; }

        public void BeginPass(int pass, RenderTargetsMap renderTargets)
        {
            if (m_bound == null || pass < 0 || pass >= Passes) throw new InvalidOperationException("pass " + pass + " of an unbound or one-pass surface");
        }

        public void EndPass() { }

        public ISurface CurrentlyBound { get { return m_bound; } }

        public ISurfaceGroup Parent { get { return null; } }

        public void Dispose() { }
    }
}
