using System;
using System.Collections.Generic;
using Jallador.Runtime;

namespace Jallador.Rendering
{
	/// <summary>
	/// The surface is a software abstraction of a vertex and a fragment shader. 
	/// It defines how a drawcall fills its canvas.
	/// </summary>
	public interface ISurface : IDisposable
	{
		#region Properties

		/// <summary>
		/// Direct access to the surfaces unique identifier
		/// </summary>
		string Identifier { get; }

		/// <summary>
		/// The unique identifier of the surface
		/// </summary>
		Symbol IdentifierAsSymbol { get; }

		/// <summary>
		/// The human readable name of the surface
		/// </summary>
		string Name { get; }

		#endregion

		#region Pass Politics

		/// <summary>
		/// The passes available in this surface
		/// </summary>
		int Passes { get; }

		#endregion

		#region Parameters

		/// <summary>
		/// All global (pass-independent) uniform parameters
		/// </summary>
		List<ISurfaceParamUniform> UniformParameters { get; }

		/// <summary>
		/// Returns the uniform parameter with specified semantic or null if no such parameter exists.
		/// </summary>
		ISurfaceParamUniform GetUniformParameter(string semantic);

		/// <summary>
		/// All varying (pass-dependent) parameters
		/// </summary>
		List<ISurfaceParamVarying> VaryingParameters(int pass);

		/// <summary>
		/// Returns the varying parameter with specified semantic and for the given pass or null if no such parameter exists.
		/// </summary>
		ISurfaceParamVarying GetVaryingParameter(string semantic, int pass);

		#endregion

		#region Methods

		/// <summary>
		/// Only bind the surface without pass
		/// </summary>
		void Bind();

		/// <summary>
		/// Unbind the surface without pass
		/// </summary>
		void Unbind();

		/// <summary>
		/// Begin a pass 
		/// </summary>
		void BeginPass(int pass, RenderTargetsMap renderTargets);

		/// <summary>
		/// Ends the pass of this surface, the owner may rebind a pass of the surfaces or may
		/// bind another surface, which can lead to different uniform/varying buffer layouts
		/// and multiple client do not have a chance to react to the new layout in time.
		/// Be sure to do the unbinding always at the very end of the calling code.
		/// </summary>
		void EndPass();

		/// <summary>
		/// Typed as ISurface, so the value can be a different surface from this one.
		/// </summary>
		ISurface CurrentlyBound { get; }

		/// <summary>
		/// Typed as ISurfaceGroup, the type that lists surfaces as Variants and selects one through
		/// CurrentVariant.
		/// </summary>
		ISurfaceGroup Parent { get; }

		#endregion
	}

	public interface ISurfaceGroup : IDisposable
	{
		/// <summary>
		/// Settable, so which variant is current can change after the group has been created.
		/// </summary>
		ISurface CurrentVariant { get; set; }
		List<ISurface> Variants { get; }
		/// <summary>
		/// Typed as object to keep this interface free of any renderer-specific shader type, so
		/// callers must cast to the concrete type.
		/// </summary>
		object UnderlyingShader { get; }
	}

	public interface ISurfaceParamUniform
	{
		string Name { get; }

		/// <summary>
		/// This is the string GetUniformParameter matches against; that lookup returns null when no
		/// parameter has the given semantic.
		/// </summary>
		string Semantic { get; }

		/// <summary>
		/// Returns or sets the value of the parameter, whereas the type is the native type of the parameter. The type of the value to be set depends on the declared type in the shader source:
		/// - any Jallador convertible type, that is specified in the shader source
		/// - Any renderer specific type, that will be the pendant of the convertible type defined in the shader source
		/// - Opaque types like  samplers can only be set using either an ImageTexture or some renderer specific subtype of the generic ImageTexture
		/// - At the moment not possible, arrays of any kind.
		/// </summary>
		object Value { get; set; }

		/// <summary>
		/// Returns or sets the value of the parameter. This is the native type of the parameter. This type can even be
		/// changed to something different until the next pass. The type of the value to be set can be:
		/// - any Jallador convertible type, that is specified in the shader source and also implements the IConvertible interface
		/// - Any native renderer specific type, that is the pendant of the convertible type defined in the shader source
		/// - Most opaque types like textures can only be set using either an ImageTexture or some renderer specific subtype of the generic ImageTexture. 
		/// - At the moment not possible, arrays of any kind.
		/// </summary>
		Type Type { get; set; }

		/// <summary>
		/// The owning surface; a parameter read or set while another surface is bound may meet a
		/// different layout, as EndPass notes.
		/// </summary>
		ISurface ParentSurface { get; }
	}

	public interface ISurfaceParamVarying
	{
		/// <summary>
		/// The string form is what GetVaryingParameter matches, together with the pass;
		/// ShaderSemantic is the typed form used elsewhere, as in CreateBuffer.
		/// </summary>
		string Semantic { get; }
		ShaderSemantic ShaderSemantic { get; }
	}
}
