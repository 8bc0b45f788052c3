// ReSharper disable UnusedMember.Global
// ReSharper disable InconsistentNaming

using Jallador.Runtime;
using Jallador.Math;

namespace Jallador.Rendering
{
    /// <summary>
    ///   A point light source radiating in all directions.
    /// </summary>
    public struct PointLight : ILightSource
    {
        /// <summary>
        /// As a struct, changing a copy (for example one read from a collection) leaves the
        /// original unchanged. The position is stored as given.
        /// </summary>
        private V3d m_position;
        private C4f m_color;
        /// <summary>
        /// Name and user values start null. No constructor allocates the dictionary, so it must be
        /// assigned before entries are added.
        /// </summary>
        private Symbol m_name;
        private SymbolDict<object> m_userValues;

        /// <summary>
        ///   Constructor.
        ///   
        /// </summary>
        /// <param name = "position">Position of light.</param>
        /// <param name = "color">Color of emitted light.</param>
        public PointLight(V3d position, C4f color)
        {
            m_position = position;
            m_color = color;
            m_name = null;
            m_userValues = null;
        }

        /// <summary>
        ///   Constructor.
        /// </summary>
        /// <param name = "position">Position of light.</param>
        public PointLight(V3d position)
            : this(position, C4f.White)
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
            get { return LightSourceType.Point; }
        }
    }
}
