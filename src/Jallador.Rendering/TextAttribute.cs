/*
 * Bundles text layout (vertical, horizontal, behavior), a font and a color. The font properties
 * forward to an owned FontAttributes object, so FontStyle, FontName and FontSize read and write
 * that object. Both constructors default to top-left, word-break layout and white. The
 * parameterless one also picks a regular 12 pt Arial font. The other takes name, size and style
 * from its arguments unchecked.
 */
using System;
using System.Drawing;
namespace Jallador.Rendering
{
    public class TextAttribute
    {
        private TextLayout.Vertical m_verticalFormat;
        private TextLayout.Horizontal m_horizontalFormat;
        private TextLayout.Behavior m_behavior;

        private FontAttributes m_fontAttribute;

        private Jallador.Math.C4b m_color;

        public TextAttribute()
        {
            m_verticalFormat = TextLayout.Vertical.Top;
            m_horizontalFormat = TextLayout.Horizontal.Left;
            m_behavior = TextLayout.Behavior.WordBreak;

            // Size 12 is in points, as FontAttributes stores it.
            m_fontAttribute = new FontAttributes()
            {
                Style = FontStyle.Regular,
                Name = "Arial",
                Size = 12
            };

            m_color = Jallador.Math.C4b.White;
        }

        public TextAttribute(string name, float size, FontStyle style)
        {
            m_verticalFormat = TextLayout.Vertical.Top;
            m_horizontalFormat = TextLayout.Horizontal.Left;
            m_behavior = TextLayout.Behavior.WordBreak;

            // The name is stored as given, including null.
            m_fontAttribute = new FontAttributes();
            m_fontAttribute.Style = style;
            m_fontAttribute.Name = name;
            m_fontAttribute.Size = size;

            m_color = Jallador.Math.C4b.White;
        }

        public TextLayout.Vertical VerticalLayout
        {
            get { return m_verticalFormat; }
            set { m_verticalFormat = value; }
        }

        public TextLayout.Horizontal HorizontalLayout
        {
            get { return m_horizontalFormat; }
            set { m_horizontalFormat = value; }
        }

        public TextLayout.Behavior Behavior
        {
            get { return m_behavior;  }
            set { m_behavior = value; }
        }

        /// <summary>
        /// m_fontAttribute is set in both constructors and never replaced, so these forwarding
        /// properties never see null.
        /// </summary>
        public FontStyle FontStyle
        {
            get { return m_fontAttribute.Style; }
            set { m_fontAttribute.Style= value; }
        }

        public string FontName
        {
            get { return m_fontAttribute.Name; }
            set { m_fontAttribute.Name = value; }
        }

        public float FontSize
        {
            get { return m_fontAttribute.Size; }
            set { m_fontAttribute.Size = value; }
        }

        public Jallador.Math.C4b Color
        {
            get { return m_color; }
            set { m_color = value; }
        }
    }
}
