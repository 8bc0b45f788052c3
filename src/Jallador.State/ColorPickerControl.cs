using System;
using System.Drawing;
using System.Windows.Forms;
using Jallador.Math;

namespace Jallador.State
{
    /// <summary>
    /// Shows a colour as a swatch; clicking it lets the user pick another in a colour dialog.
    /// <see cref="ColorChanged"/> is raised when the user has picked a colour, not when <see cref="Color"/> is set.
    /// </summary>
    public class ColorPickerControl : UserControl
    {
        private C4b m_color;

        /// <summary>
        /// Raised when the user has picked a colour.
        /// </summary>
        public event EventHandler ColorChanged;

        public ColorPickerControl()
        {
            BorderStyle = BorderStyle.FixedSingle;
            Color = C4b.Black;
        }

        /// <summary>
        /// The colour shown.
        /// </summary>
        public C4b Color
        {
            get { return m_color; }
            set { m_color = value; BackColor = System.Drawing.Color.FromArgb(value.R, value.G, value.B); }
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            using (var dialog = new ColorDialog { Color = BackColor })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    OnColorPicked(new C4b(dialog.Color.R, dialog.Color.G, dialog.Color.B, (byte)255));
            }
        }

        /// <summary>
        /// Shows the colour the user picked and raises <see cref="ColorChanged"/>.
        /// </summary>
        protected void OnColorPicked(C4b color)
        {
            Color = color;
            var handler = ColorChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }
    }
}
