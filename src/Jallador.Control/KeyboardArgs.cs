using System;
using System.Windows.Forms;

namespace Jallador.Control
{
    /// <summary>
    /// Arguments of the <see cref="Keyboard"/> events.
    /// </summary>
    public class KeyboardArgs : EventArgs
    {
        /// <summary>
        /// Set for KeyDown and KeyUp. KeyPress leaves it at its default.
        /// </summary>
        public Keys Key;
        /// <summary>
        /// Set only for KeyPress.
        /// </summary>
        public char KeyChar;
    }
}
