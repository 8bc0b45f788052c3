/*
 * Turns WinForms input on a control into runtime events and keeps a shared world clock.
 * WinFormEventConverter subscribes to a control's focus, mouse and key events in its constructor
 * and pushes each one as an IEvent tagged with a sender id. Mouse presses record time and position
 * so the matching release can also push a click with duration and offset. Its flags choose Alt-key
 * suppression, releasing held keys on focus loss, and focusing on mouse move. WorldTime reads a
 * supplied time function on each Kernel.PreCQ raise and publishes T, dT and an observable Time
 * value.
 */
namespace Jallador.Rendering
{
    using Jallador.Math;
    using Jallador.Runtime;
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Observable of IEvent fed by one control; every pushed event carries m_senderId, so events
    /// from several converters can be told apart.
    /// </summary>
    public class WinFormEventConverter : ObservableDeprecated<IEvent>
    {
        private Control m_source;
        private Guid m_senderId;
        /// <summary>
        /// Press times by button slot: 0 left, 1 middle, 2 right; read back on release to compute
        /// click duration.
        /// </summary>
        private double[] m_time;
        private V2i[] m_pos;
        private BehaviorFlags m_flags;

        /// <summary>
        /// Uses an id derived from the control by GetHashGuidDeprecated and the Default flags.
        /// </summary>
        public WinFormEventConverter(Control source) : this(source, source.GetHashGuidDeprecated(), BehaviorFlags.Default)
        {
        }

        public WinFormEventConverter(Control source, Guid senderId) : this(source, senderId, BehaviorFlags.Default)
        {
        }

        public WinFormEventConverter(Control source, Guid senderId, BehaviorFlags flags)
        {
            this.m_source = source;
            this.m_senderId = senderId;
            this.m_time = new double[3];
            this.m_pos = new V2i[3];
            this.m_flags = flags;
            this.m_source.LostFocus += new EventHandler(this.Source_LostFocus);
            this.m_source.GotFocus += new EventHandler(this.Source_GotFocus);
            this.m_source.MouseDown += new MouseEventHandler(this.Source_MouseDown);
            this.m_source.MouseUp += new MouseEventHandler(this.Source_MouseUp);
            this.m_source.MouseDoubleClick += new MouseEventHandler(this.Source_MouseDoubleClick);
            this.m_source.MouseWheel += new MouseEventHandler(this.Source_MouseWheel);
            this.m_source.MouseMove += new MouseEventHandler(this.Source_MouseMove);
            this.m_source.KeyDown += new KeyEventHandler(this.Source_KeyDown);
            this.m_source.KeyUp += new KeyEventHandler(this.Source_KeyUp);
            this.m_source.KeyPress += new KeyPressEventHandler(this.Source_KeyPress);
        }

        ~WinFormEventConverter()
        {
            this.m_source.LostFocus -= new EventHandler(this.Source_LostFocus);
            this.m_source.GotFocus -= new EventHandler(this.Source_GotFocus);
            this.m_source.MouseDown -= new MouseEventHandler(this.Source_MouseDown);
            this.m_source.MouseUp -= new MouseEventHandler(this.Source_MouseUp);
            this.m_source.MouseDoubleClick -= new MouseEventHandler(this.Source_MouseDoubleClick);
            this.m_source.MouseWheel -= new MouseEventHandler(this.Source_MouseWheel);
            this.m_source.MouseMove -= new MouseEventHandler(this.Source_MouseMove);
            this.m_source.KeyDown -= new KeyEventHandler(this.Source_KeyDown);
            this.m_source.KeyUp -= new KeyEventHandler(this.Source_KeyUp);
            this.m_source.KeyPress -= new KeyPressEventHandler(this.Source_KeyPress);
        }

        private void Source_KeyDown(object sender, KeyEventArgs e)
        {
            // Keys.Menu is the WinForms code for Alt; suppressing it keeps the keystroke from
            // going on to KeyPress and menu handling, while the begin event below is still pushed.
            if ((this.m_flags & BehaviorFlags.DisableWinformsMenuKeyHandling) == BehaviorFlags.DisableWinformsMenuKeyHandling)
            {
                if (e.KeyCode == System.Windows.Forms.Keys.Menu)
                {
                    e.SuppressKeyPress = true;
                }
            }

            // The WinForms key code is cast to int to look up the matching key event description.
            this.PushNext(KeyEvents.Get((int)e.KeyCode).CreateBegin(this.m_senderId));
        }

        private void Source_KeyPress(object sender, KeyPressEventArgs e)
        {
            this.PushNext(KeyEvents.KeyPress.Create(e.KeyChar, this.m_senderId));
        }

        private void Source_KeyUp(object sender, KeyEventArgs e)
        {
            this.PushNext(KeyEvents.Get((int)e.KeyCode).CreateEnd(this.m_senderId));
        }

        private void Source_LostFocus(object sender, EventArgs e)
        {
            // Resets before pushing LostFocus, so listeners see held keys end before the focus
            // change.
            if ((m_flags & BehaviorFlags.ResetKeyEventsOnLostFocus) == BehaviorFlags.ResetKeyEventsOnLostFocus)
            {
                ResetKeyStates();
            }

            this.PushNext(Events.LostFocus.Create(this.m_senderId));
        }

        private void Source_GotFocus(object sender, EventArgs e)
        {
            this.PushNext(Events.GotFocus.Create(this.m_senderId));
        }

        private void ResetKeyStates()
        {
            // A key released after focus has moved raises KeyUp on another control, so keys still
            // on for this sender would stay down; each gets an end event here.
            var table = Kernel.EventTable;
            foreach (Jallador.Runtime.Keys key in Enum.GetValues(typeof(Jallador.Runtime.Keys)))
            {
                if (table[key, m_senderId].IsOn)
                {
                    // Uses FireEnd on the key event rather than PushNext on this observable.
                    KeyEvents.Get(key).FireEnd(m_senderId);
                }
            }
        }

        private void Source_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            V2i position = new V2i(e.X, e.Y);
            // Other buttons, such as the X buttons, push nothing here or in MouseDown and MouseUp.
            switch (e.Button)
            {
                case MouseButtons.Left:
                    this.PushNext(MouseEvents.LeftDoubleClick.Create(position, this.m_senderId));
                    break;

                case MouseButtons.Middle:
                    this.PushNext(MouseEvents.MiddleDoubleClick.Create(position, this.m_senderId));
                    break;

                case MouseButtons.Right:
                    this.PushNext(MouseEvents.RightDoubleClick.Create(position, this.m_senderId));
                    break;
            }
        }

        private void Source_MouseDown(object sender, MouseEventArgs e)
        {
            V2i position = new V2i(e.X, e.Y);
            switch (e.Button)
            {
                case MouseButtons.Left:
                    // Kept so the release in Source_MouseUp can report how long and how far the
                    // press lasted.
                    this.m_time[0] = Kernel.T;
                    this.m_pos[0] = position;
                    this.PushNext(MouseEvents.Left.CreateBegin(position, this.m_senderId));
                    break;

                case MouseButtons.Middle:
                    this.m_time[1] = Kernel.T;
                    this.m_pos[1] = position;
                    this.PushNext(MouseEvents.Middle.CreateBegin(position, this.m_senderId));
                    break;

                case MouseButtons.Right:
                    this.m_time[2] = Kernel.T;
                    this.m_pos[2] = position;
                    this.PushNext(MouseEvents.Right.CreateBegin(position, this.m_senderId));
                    break;
            }
        }

        private void Source_MouseMove(object sender, MouseEventArgs e)
        {
            // Off in Default; when set, hovering gives the control keyboard focus without a click.
            // Senders that are not controls are skipped.
            if ((this.m_flags & BehaviorFlags.SetFocusOnMouseMove) == BehaviorFlags.SetFocusOnMouseMove)
            {
                var c = sender as Control;
                if (c != null)
                {
                    c.Focus();
                }
            }
            this.PushNext(MouseEvents.Move.Create(new V2i(e.X, e.Y), this.m_senderId));
        }

        private void Source_MouseUp(object sender, MouseEventArgs e)
        {
            V2i position = new V2i(e.X, e.Y);
            switch (e.Button)
            {
                // Pushes the end, then a click from the stored press: pressed at T 2.0 on (10,20)
                // and released at T 2.25 on (13,18) gives Duration 0.25, Delta (13,18) minus
                // (10,20), Position (13,18).
                case MouseButtons.Left:
                    this.PushNext(MouseEvents.Left.CreateEnd(this.m_senderId));
                    this.PushNext(MouseEvents.LeftClick.Create(new MouseEvents.ClickArgs { Duration = Kernel.T - this.m_time[0], Delta = position - this.m_pos[0], Position = position }, this.m_senderId));
                    break;

                case MouseButtons.Middle:
                    this.PushNext(MouseEvents.Middle.CreateEnd(this.m_senderId));
                    this.PushNext(MouseEvents.MiddleClick.Create(new MouseEvents.ClickArgs { Duration = Kernel.T - this.m_time[1], Delta = position - this.m_pos[1], Position = position }, this.m_senderId));
                    break;

                case MouseButtons.Right:
                    this.PushNext(MouseEvents.Right.CreateEnd(this.m_senderId));
                    this.PushNext(MouseEvents.RightClick.Create(new MouseEvents.ClickArgs { Duration = Kernel.T - this.m_time[2], Delta = position - this.m_pos[2], Position = position }, this.m_senderId));
                    break;
            }
        }

        private void Source_MouseWheel(object sender, MouseEventArgs e)
        {
            // Raw WinForms wheel delta, commonly 120 per notch, its sign giving direction.
            this.PushNext(MouseEvents.Wheel.Create(e.Delta, this.m_senderId));
        }

        [Flags]
        public enum BehaviorFlags
        {
            /// <summary>
            /// Default is 0x03: reset and Alt suppression on, focus on mouse move off.
            /// </summary>
            Default = ResetKeyEventsOnLostFocus|DisableWinformsMenuKeyHandling,
            ResetKeyEventsOnLostFocus = 0x01,
            DisableWinformsMenuKeyHandling = 0x02,
            SetFocusOnMouseMove = 0x04,
        }

        public static class Events
        {
            public static readonly EventDescription LostFocus = new EventDescription("WinFormEventConverter.LostFocus");
            public static readonly EventDescription GotFocus = new EventDescription("WinFormEventConverter.GotFocus");
            public static readonly EventDescription Click = new EventDescription("WinFormEventConverter.Click");
        }
    }

    public static class WorldTime
    {
        private static Func<double> s_timeProvider;
        public static Value<double> Time;
        private static double m_t;
        private static double m_dt;

        /// <summary>
        /// Runs on first use of WorldTime, so T stays 0 and nothing updates until the class is
        /// touched.
        /// </summary>
        static WorldTime()
        {
            WorldTime.Time = new Value<double>(0.0);
            WorldTime.m_t = 0.0;
            WorldTime.m_dt = 0.0;
            // Each Kernel.PreCQ raise pulls a new time from the provider.
            Kernel.PreCQ += delegate (object sender, EventArgs e) {
                WorldTime.Update();
            };
        }

        public static double dT =>
            m_dt;

        /// <summary>
        /// Set-only; the function is called on every update, and a null provider makes the next
        /// update set T to 0.0.
        /// </summary>
        public static Func<double> TimeProvider
        {
            set
            {
                s_timeProvider = value;
            }
        }

        public static double T
        {
            get => 
                m_t;
            private set
            {
                // dT is the step since the previous update: going from 1.0 to 1.016 gives 0.016; a
                // provider cleared after 1.016 gives -1.016.
                m_dt = value - WorldTime.m_t;
                WorldTime.m_t = value;
                // Mirrors T into the observable Time value so subscribers see the same number.
                Time.Val = WorldTime.m_t;
            }
        }

        private static void Update()
        {
            // Read once into a local so the null check and the call use the same delegate.
            Func<double> func = s_timeProvider;
            T = (func != null) ? func() : 0.0;
        }
    }
}
