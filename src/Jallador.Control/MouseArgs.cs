/*
 * Event data holding a copy of a Mouse's position, wheel and button state, together with the
 * position and wheel deltas.
 */
namespace Jallador.Control
{
    using System;
    using System.Windows.Forms;
    using Jallador.Math;

    public class MouseArgs : EventArgs
    {
        public V2d Position;
        public V2d dPosition;
        public double Wheel;
        public double dWheel;
        public bool LeftButton;
        public bool MiddleButton;
        public bool RightButton;

        /// <summary>
        /// Fields are copied one by one, so reassigning a Mouse property afterwards does not alter
        /// these args.
        /// </summary>
        public MouseArgs(Mouse copyFrom)
        {
            Position = copyFrom.Position;
            dPosition = copyFrom.dPosition;
            Wheel = copyFrom.Wheel;
            dWheel = copyFrom.dWheel;
            LeftButton = copyFrom.LeftButton;
            MiddleButton = copyFrom.MiddleButton;
            RightButton = copyFrom.RightButton;
        }
    }
}
