// ReSharper disable UnusedMember.Global
// ReSharper disable InconsistentNaming

using Jallador.Math;
using Jallador.Runtime;

namespace Jallador.Rendering
{
    /// <summary>
    ///   An infinite directional light source.
    /// </summary>
    public struct DirectionalLight : ILightSource
    {
        /// <summary>
        /// As a struct, changing a copy (for example one read from a collection) leaves the
        /// original unchanged. The direction is stored as given, with no normalization.
        /// </summary>
        private V3d m_direction;
        private C4f m_color;
        /// <summary>
        /// Name and user values start null. No constructor allocates the dictionary, so it must be
        /// assigned before entries are added.
        /// </summary>
        private Symbol m_name;
        private SymbolDict<object> m_userValues;

        /// <summary>
        ///   Constructor.
        /// </summary>
        /// <param name = "direction">Direction of emitted light.</param>
        /// <param name = "color">Color of emitted light.</param>
        public DirectionalLight(V3d direction, C4f color)
        {
            m_direction = direction;
            m_color = color;
            m_name = null;
            m_userValues = null;
        }

        /// <summary>
        ///   Constructor.
        /// </summary>
        /// <param name = "direction">Direction of emitted light.</param>
        public DirectionalLight(V3d direction)
            : this(direction, C4f.White)
        {
        }

        /// <summary>
        ///   Direction of emitted light.
        /// </summary>
        public V3d Direction
        {
            get { return m_direction; }
            set { m_direction = value; }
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
            get { return LightSourceType.Directional; }
        }
    }
}
