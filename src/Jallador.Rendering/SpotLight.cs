// ReSharper disable UnusedMember.Global
// ReSharper disable InconsistentNaming

using Jallador.Runtime;
using Jallador.Math;

namespace Jallador.Rendering
{
    /// <summary>
    ///   A cone-shaped light source.
    /// </summary>
    public struct SpotLight : ILightSource
    {
        /// <summary>
        /// As a struct, changing a copy (for example one read from a collection) leaves the
        /// original unchanged. All values are stored as given.
        /// </summary>
        private V3d m_position;
        private V3d m_direction;
        /// <summary>
        /// Per the docs, light falls from 1 at phi to 0 at theta, so phi is the inner angle and
        /// theta the outer one. Neither the constructor nor the setters check their order, range or
        /// units.
        /// </summary>
        private double m_theta;
        private double m_phi;
        /// <summary>
        /// Exponent that shapes the transition between phi and theta. It is stored unchecked.
        /// </summary>
        private double m_falloff;
        private C4f m_color;
        private Symbol m_name;
        private SymbolDict<object> m_userValues;

        /// <summary>
        ///   Constructor.
        ///   
        /// </summary>
        /// <param name = "position">Position of light.</param>
        /// <param name = "direction">Direction of light.</param>
        /// <param name = "theta">Cutoff angle.</param>
        /// <param name = "phi">Angle where no glossiness is applied.</param>
        /// <param name = "falloff">Falloff exponent. Light decreases to 0 at angle theta, from 1 at angle phi.</param>
        /// <param name = "color">Color of emitted light.</param>
        public SpotLight(
            V3d position, V3d direction,
            double theta, double phi, double falloff,
            C4f color)
        {
            m_position  = position;
            // Direction is not normalized here.
            m_direction = direction;
            m_theta     = theta;
            m_phi       = phi;
            m_falloff   = falloff;
            m_color     = color;
            // Name and user values start null. No constructor allocates the dictionary, so it must
            // be assigned before entries are added.
            m_name      = null;
            m_userValues = null;
        }

        /// <summary>
        ///   Constructor.
        ///   
        /// </summary>
        /// <param name = "position">Position of light.</param>
        /// <param name = "direction">Direction of light.</param>
        /// <param name = "theta">Cutoff angle.</param>
        /// <param name = "phi">Angle where no glossiness is applied.</param>
        /// <param name = "falloff">Falloff exponent. Light decreases to 0 at angle theta, from 1 at angle phi.</param>
        public SpotLight(
            V3d position, V3d direction,
            double theta, double phi, double falloff)
            : this(position, direction, theta, phi, falloff, C4f.White)
        {
        }

        /// <summary>
        ///   Position of light.
        /// </summary>
        public V3d Position
        {
            get { return m_position; }
            set { m_position = value; }
        }

        /// <summary>
        ///   Direction of light.
        /// </summary>
        public V3d Direction
        {
            get { return m_direction; }
            set { m_direction = value; }
        }

        /// <summary>
        ///   Cutoff angle.
        /// </summary>
        public double Theta
        {
            get { return m_theta; }
            set { m_theta = value; }
        }

        /// <summary>
        ///   Angle where no glossiness is applied.
        /// </summary>
        public double Phi
        {
            get { return m_phi; }
            set { m_phi = value; }
        }

        /// <summary>
        ///   Falloff exponent. Light decreases to 0 at angle theta, from 1 at angle phi.
        /// </summary>
        public double Falloff
        {
            get { return m_falloff; }
            set { m_falloff = value; }
        }

        /// <summary>
        ///   Color of light.
        /// </summary>
        public C4f Color
        {
            get { return m_color; }
            set { m_color = value; }
        }

        /// <summary>
        ///   Name of light.
        /// </summary>
        public Symbol Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        /// <summary>
        ///   User values of light.
        /// </summary>
        public SymbolDict<object> UserValues
        {
            get { return m_userValues; }
            set { m_userValues = value; }
        }

        /// <summary>
        /// Constant for this struct whatever its field values, so callers can tell light kinds
        /// apart through ILightSource.
        /// </summary>
        public LightSourceType LightSourceType
        {
            get { return LightSourceType.Spot; }
        }
    }
}
