/*
 * Plain mutable holder for a font's name, size in points and style, with no checks. A new instance
 * has a null name, size 0 and FontStyle.Regular (value 0).
 */
using System.Drawing;

namespace Jallador.Rendering
{
    public class FontAttributes
    {
        private string m_name;
        private float m_size; // in pt
        private FontStyle m_style;

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }
        public float Size
        {
            get { return m_size; }
            set { m_size = value; }
        }
        public FontStyle Style
        {
            get { return m_style; }
            set { m_style = value; }
        }

        public FontAttributes()
        { }
    }
}
