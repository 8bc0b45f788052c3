using System.Windows.Forms;

namespace Jallador.State
{
    /// <summary>
    /// A path text box with a browse button beside it; <see cref="WinFormsFilePickerBinder"/> works on both.
    /// </summary>
    public class FilePickerControl : UserControl
    {
        internal TextBox m_textBox;
        internal Button m_button;

        public FilePickerControl()
        {
            m_textBox = new TextBox { Dock = DockStyle.Fill };
            m_button = new Button { Dock = DockStyle.Right, Width = 24, Text = "..." };
            Controls.Add(m_textBox);
            Controls.Add(m_button);
            Height = m_textBox.Height;
        }
    }
}
