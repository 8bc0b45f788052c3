using System;
using Jallador.Math;
using Jallador.Runtime;

namespace Jallador.State
{
    /// <summary>
    /// The state of a mouse over a control: buttons, position and the wheel turned since the last
    /// frame. Every change counts up the generation and raises Changed; clicks, enter, hover and leave
    /// are raised as events from <see cref="StateManager.CQ"/>, like the events of <see cref="Keyboard"/>.
    /// </summary>
    public class Mouse : IStateWithAccumulation, IState, IGenerational
    {
        int m_generation = 0;
        bool m_leftButton, m_middleButton, m_rightButton;
        V2i m_position;
        int m_wheel;

        /// <summary>Raised from <see cref="StateManager.CQ"/> after the matching Signal call.</summary>
        public event EventHandler<MouseArgs> Click;
        public event EventHandler<MouseArgs> DoubleClick;
        public event EventHandler<MouseArgs> Enter;
        public event EventHandler<MouseArgs> Hover;
        public event EventHandler<MouseArgs> Leave;

        /// <summary>Queues the Click event of the button.</summary>
        public void SignalClick(MouseButton button)
        {
            Signal(Click, button);
        }

        public void SignalDoubleClick(MouseButton button)
        {
            Signal(DoubleClick, button);
        }

        public void SignalEnter()
        {
            Signal(Enter, MouseButton.Undefined);
        }

        public void SignalHover()
        {
            Signal(Hover, MouseButton.Undefined);
        }

        public void SignalLeave()
        {
            Signal(Leave, MouseButton.Undefined);
        }

        /// <summary>Whether the button is down.</summary>
        public bool LeftButton
        {
            get { return m_leftButton; }
            set { if (m_leftButton != value) { m_leftButton = value; Update(); } }
        }

        public bool MiddleButton
        {
            get { return m_middleButton; }
            set { if (m_middleButton != value) { m_middleButton = value; Update(); } }
        }

        public bool RightButton
        {
            get { return m_rightButton; }
            set { if (m_rightButton != value) { m_rightButton = value; Update(); } }
        }

        /// <summary>
        /// The position in control pixels.
        /// </summary>
        public V2i Position
        {
            get { return m_position; }
            set { if (m_position != value) { m_position = value; Update(); } }
        }

        /// <summary>
        /// The wheel delta accumulated since the last <see cref="ResetAccumulatedState"/>.
        /// </summary>
        public int Wheel
        {
            get { return m_wheel; }
            set { if (m_wheel != value) { m_wheel = value; Update(); } }
        }

        void Signal(EventHandler<MouseArgs> eh, MouseButton button)
        {
            if (eh != null)
            {
                var args = new MouseArgs { Mouse = this, Button = button };
                StateManager.CQ.Enqueue(s => eh(this, args));
            }
            Update();
        }

        void Update()
        {
            m_generation++;
            var c = Changed;
            if (c != null) c(this, new StateChangedEventArgs(this));
        }

        /// <summary>Clears the wheel delta; the state manager calls it after each frame.</summary>
        public void ResetAccumulatedState()
        {
            m_wheel = 0;
        }

        public void Init(object value)
        {
            var m = value as Mouse;
            if (m != null) InternalSet(m, this);
        }

        public IState DeepClone()
        {
            var o = new Mouse();
            InternalSet(this, o);
            return o;
        }

        public void SetFrom(IState other, bool fireChanged)
        {
            var m = other as Mouse;
            if (m != null) InternalSet(m, this);
            m_generation++;
            var c = Changed;
            if (fireChanged && c != null) c(this, new StateChangedEventArgs(this));
        }

        static void InternalSet(Mouse from, Mouse to)
        {
            to.m_leftButton = from.m_leftButton;
            to.m_middleButton = from.m_middleButton;
            to.m_rightButton = from.m_rightButton;
            to.m_position = from.m_position;
            to.m_wheel = from.m_wheel;
        }

        public event EventHandler<StateChangedEventArgs> Changed;

        public int Generation { get { return m_generation; } }
    }
}
