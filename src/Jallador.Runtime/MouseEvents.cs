using Jallador.Math;

namespace Jallador.Runtime
{
    /// <summary>
    /// The mouse events: buttons held (begin with the position), clicks, double clicks, moves and the wheel.
    /// </summary>
    public static class MouseEvents
    {
        /// <summary>A click: how long the button was down, how far the mouse went meanwhile, where it ended.</summary>
        public class ClickArgs
        {
            /// <summary>Seconds between press and release.</summary>
            public double Duration;

            /// <summary>Release position minus press position, in pixels.</summary>
            public V2i Delta;

            /// <summary>Release position, in pixels.</summary>
            public V2i Position;
        }

        public static readonly BeginEndEventDescription<V2i> Left = new BeginEndEventDescription<V2i>("Mouse.Left");
        public static readonly BeginEndEventDescription<V2i> Middle = new BeginEndEventDescription<V2i>("Mouse.Middle");
        public static readonly BeginEndEventDescription<V2i> Right = new BeginEndEventDescription<V2i>("Mouse.Right");

        public static readonly EventDescription<ClickArgs> LeftClick = new EventDescription<ClickArgs>("Mouse.LeftClick");
        public static readonly EventDescription<ClickArgs> MiddleClick = new EventDescription<ClickArgs>("Mouse.MiddleClick");
        public static readonly EventDescription<ClickArgs> RightClick = new EventDescription<ClickArgs>("Mouse.RightClick");

        public static readonly EventDescription<V2i> LeftDoubleClick = new EventDescription<V2i>("Mouse.LeftDoubleClick");
        public static readonly EventDescription<V2i> MiddleDoubleClick = new EventDescription<V2i>("Mouse.MiddleDoubleClick");
        public static readonly EventDescription<V2i> RightDoubleClick = new EventDescription<V2i>("Mouse.RightDoubleClick");

        /// <summary>The new position, in pixels.</summary>
        public static readonly EventDescription<V2i> Move = new EventDescription<V2i>("Mouse.Move");

        /// <summary>The wheel delta (120 a notch).</summary>
        public static readonly EventDescription<int> Wheel = new EventDescription<int>("Mouse.Wheel");
    }
}
