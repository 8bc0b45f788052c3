using System;
using Jallador.Math;
using Jallador.Runtime;

namespace Jallador.State
{
    /// <summary>
    /// The state of a mouse over a control: buttons, position and the wheel turned since the last
    /// frame. Every change, and every click, enter, hover and leave, counts up the generation and
    /// raises Changed.
    /// </summary>
    public class Mouse : IStateWithAccumulation, IState, IGenerational
    {
        int m_generation = 0;
        bool m_leftButton, m_middleButton, m_rightButton;
        V2i m_position;
        int m_wheel;

        /// <summary>A click of the button: a change.</summary>
        public void SignalClick(MouseButton button)
        {
            Update();
        }

        public void SignalDoubleClick(MouseButton button)
        {
            Update();
        }

        public void SignalEnter()
        {
            Update();
        }

        public void SignalHover()
        {
            Update();
        }

        public void SignalLeave()
        {
            Update();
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
