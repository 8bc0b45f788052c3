using System;

namespace Jallador.State
{
    /// <summary>
    /// The arguments of a <see cref="Mouse"/> event.
    /// </summary>
    public class MouseArgs : EventArgs
    {
        public Mouse Mouse;
        public MouseButton Button;
    }
}
