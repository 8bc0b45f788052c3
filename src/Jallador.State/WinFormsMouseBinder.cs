/*
 * Forwards mouse events from a WinForms control into a Mouse shared state and raises Changed
 * afterwards. Init stores the mouse and the control, records the mouse's Generation, and
 * subscribes at once through Connect. The state-based Init requires exactly one state, cast to
 * Mouse. Clicks, double clicks and presses map only the left, middle and right buttons, and
 * position, wheel and enter/hover/leave are copied or signalled directly. Each handler writes to
 * the mouse before firing Changed, so subscribers read the updated state. Connect and Disconnect
 * are guarded by m_connected, so repeated calls have no extra effect.
 */
#region Using Directives

using Jallador.SceneGraph;
using System;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace Jallador.State
{
    using System.Windows.Forms;
    public class WinFormsMouseBinder : IBinderWithConnect
    {
        private Mouse m_mouse;
        private Control m_control;
        private int m_generation;
        /// <summary>
        /// Set only by Connect and Disconnect, and read by IsConnected.
        /// </summary>
        private bool m_connected = false;

        #region Constructor

        /// <summary>
        /// Initializes an instance of WinFormsMouseBinder.
        /// </summary>
        public WinFormsMouseBinder()
        {
        }

        public WinFormsMouseBinder(Mouse mouse, Control control)
        {
            Init(mouse, control);
        }

        #endregion

        #region Initialisation

        /// <summary>
        /// Initialize the binder using a Mouse and a form.
        /// </summary>
        public void Init(Mouse mouse, Control control)
        {
            m_mouse = mouse;
            m_control = control;
            // Records the mouse's generation at the moment the binder is bound.
            m_generation = m_mouse.Generation;
            Connect();
        }

        /// <summary>
        /// Initialize the binder using states, spec, and a control.
        /// </summary>
        public void Init(IEnumerable<IState> states, ISpec spec, object target)
        {
            var sArray = states.ToArray();
            // Any count other than one throws; a wrong state type or target type fails in the
            // casts below.
            if (sArray.Length != 1) throw new NotImplementedException();
            Init((Mouse)sArray[0], (Control)target);
        }

        /// <summary>
        /// The set of shared states this binder is currently linked to.
        /// </summary>
        public IEnumerable<IState> States
        {
            get
            {
                // An iterator, so the mouse field is read lazily on enumeration.
                yield return m_mouse;
            }
        }

        public void ReplaceStates(IEnumerable<IState> states, ISpec spec)
        {
            throw new NotImplementedException();
        }

        public void Connect()
        {
            if (!m_connected)
            {
                // Nine events are hooked; Disconnect removes the same nine, so both lists must
                // change together.
                m_control.MouseClick += OnMouseClick;
                m_control.MouseDoubleClick += OnMouseDoubleClick;
                m_control.MouseDown += OnMouseDown;
                m_control.MouseEnter += OnMouseEnter;
                m_control.MouseHover += OnMouseHover;
                m_control.MouseLeave += OnMouseLeave;
                m_control.MouseMove += OnMouseMove;
                m_control.MouseUp += OnMouseUp;
                m_control.MouseWheel += OnMouseWheel;
                m_connected = true;
            }
        }

        public void Disconnect()
        {
            if (m_connected)
            {
                m_control.MouseClick -= OnMouseClick;
                m_control.MouseDoubleClick -= OnMouseDoubleClick;
                m_control.MouseDown -= OnMouseDown;
                m_control.MouseEnter -= OnMouseEnter;
                m_control.MouseHover -= OnMouseHover;
                m_control.MouseLeave -= OnMouseLeave;
                m_control.MouseMove -= OnMouseMove;
                m_control.MouseUp -= OnMouseUp;
                m_control.MouseWheel -= OnMouseWheel;
                m_connected = false;
            }
        }
        #endregion

        #region Control Implementation
        void OnMouseClick(object sender, MouseEventArgs e)
        {
            // Other buttons, such as the extra side buttons, send no click to the mouse but still
            // fall through to SignalChange.
            switch (e.Button)
            {
                case MouseButtons.Left:
                    m_mouse.SignalClick(MouseButton.Left);
                    break;
                case MouseButtons.Middle:
                    m_mouse.SignalClick(MouseButton.Middle);
                    break;
                case MouseButtons.Right:
                    m_mouse.SignalClick(MouseButton.Right);
                    break;
            }
            SignalChange();
        }

        void OnMouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Same mapping as single clicks: unmapped buttons still raise Changed without updating
            // the mouse.
            switch (e.Button)
            {
                case MouseButtons.Left:
                    m_mouse.SignalDoubleClick(MouseButton.Left);
                    break;
                case MouseButtons.Middle:
                    m_mouse.SignalDoubleClick(MouseButton.Middle);
                    break;
                case MouseButtons.Right:
                    m_mouse.SignalDoubleClick(MouseButton.Right);
                    break;
            }
            SignalChange();
        }

        void OnMouseDown(object sender, MouseEventArgs e)
        {
            switch (e.Button)
            {
                // Pressed flags are set here and cleared in OnMouseUp, so the flags follow the
                // physical button state.
                case MouseButtons.Left: 
                    m_mouse.LeftButton = true;
                    break;
                case MouseButtons.Middle:
                    m_mouse.MiddleButton = true;
                    break;
                case MouseButtons.Right:
                    m_mouse.RightButton = true;
                    break;
                default:
                    // Unlike click handlers, unmapped buttons return early, so no Changed is
                    // raised for them.
                    return;
            }
            SignalChange();
        }

        void OnMouseEnter(object sender, EventArgs e)
        {
            m_mouse.SignalEnter();
            SignalChange();
        }

        void OnMouseHover(object sender, EventArgs e)
        {
            m_mouse.SignalHover();
            SignalChange();
        }

        void OnMouseLeave(object sender, EventArgs e)
        {
            m_mouse.SignalLeave();
            SignalChange();
        }

        void OnMouseMove(object sender, MouseEventArgs e)
        {
            // e.X and e.Y are relative to the bound control's client area, not the screen.
            m_mouse.Position = new Math.V2i(e.X, e.Y);
            SignalChange();
        }
        void OnMouseUp(object sender, MouseEventArgs e)
        {
            switch (e.Button)
            {
                case MouseButtons.Left:
                    m_mouse.LeftButton = false;
                    break;
                case MouseButtons.Middle:
                    m_mouse.MiddleButton = false;
                    break;
                case MouseButtons.Right:
                    // Clears the flag set in OnMouseDown for the same button.
                    m_mouse.RightButton= false;
                    break;
                default:
                    // As in OnMouseDown, unmapped buttons raise no change.
                    return;
            }
            SignalChange();
        }
        void OnMouseWheel(object sender, MouseEventArgs e)
        {
            // Deltas accumulate rather than replace; with the usual 120 per notch, two notches up
            // add 240 to Wheel.
            m_mouse.Wheel += e.Delta;
            SignalChange();
        }

        #endregion
        #region Change handling

        /// <summary>
        /// Changed event implementation. Subscribe for change notifications from this binder.
        /// </summary>
        public event EventHandler Changed;

        private void SignalChange()
        {
            // The local copy protects against Changed becoming null between the check and the
            // call.
            var ch = Changed;
            if (ch != null) ch(this, EventArgs.Empty);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Reports whether the mouse handlers are currently attached to the control.
        /// </summary>
        public bool IsConnected
        {
            get { return m_connected; }
        }

        #endregion
    }
}
