/*
 * Forwards key events from a WinForms control into a Keyboard shared state, then raises Changed
 * after each one. Init stores the keyboard and the control, records the keyboard's Generation, and
 * subscribes right away through Connect. As a result, an instance built with the two-argument
 * constructor is live at once. The state-based Init accepts exactly one state, casts it to
 * Keyboard and the target to Control, and then reuses the direct Init. Each handler updates the
 * keyboard before firing Changed, so subscribers read the new state.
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
    public class WinFormsKeyboardBinder : IBinderWithConnect
    {
        private Keyboard m_keyboard;
        private Control m_control;
        private int m_generation;
        /// <summary>
        /// Guards Connect and Disconnect so that repeated calls neither double-subscribe nor remove
        /// handlers that were never added.
        /// </summary>
        private bool m_connected = false;

        #region Constructor

        /// <summary>
        /// Initializes an instance of WinFormsKeyboardBinder.
        /// </summary>
        public WinFormsKeyboardBinder()
        {
        }

        public WinFormsKeyboardBinder(Keyboard keyboard, Control control)
        {
            Init(keyboard, control);
        }

        #endregion

        #region Initialisation

        /// <summary>
        /// Initialize the binder using a Keyboard and a form.
        /// </summary>
        public void Init(Keyboard keyboard, Control control)
        {
            m_keyboard = keyboard;
            m_control = control;
            // Records the keyboard's generation at the moment the binder is bound.
            m_generation = m_keyboard.Generation;
            Connect();
        }

        /// <summary>
        /// Initialize the binder using states, spec, and a control.
        /// </summary>
        public void Init(IEnumerable<IState> states, ISpec spec, object target)
        {
            var sArray = states.ToArray();
            // Any count other than one throws; a non-Keyboard state or non-Control target fails in
            // the casts below.
            if (sArray.Length != 1) throw new NotImplementedException();
            Init((Keyboard)sArray[0], (Control)target);
        }

        /// <summary>
        /// The set of shared states this binder is currently linked to.
        /// </summary>
        public IEnumerable<IState> States
        {
            // An iterator, so the single keyboard is read when the sequence is enumerated, not
            // when the property is fetched.
            get
            {
                yield return m_keyboard;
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
                // KeyDown, KeyUp and KeyPress are all forwarded, so one keystroke usually produces
                // several Changed events.
                m_control.KeyDown += OnKeyDown; 
                m_control.KeyUp += OnKeyUp; 
                m_control.KeyPress += OnKeyPress; 
                m_connected = true;
            }
        }

        public void Disconnect()
        {
            if (m_connected)
            {
                m_control.KeyDown -= OnKeyDown;
                m_control.KeyUp -= OnKeyUp;
                m_control.KeyPress -= OnKeyPress;
                m_connected = false;
            }
        }
        #endregion

        #region Control Implementation
        void OnKeyDown(object sender, KeyEventArgs e)
        {
            // The keyboard is updated first so that Changed subscribers see this key already
            // applied.
            m_keyboard.SignalKeyDown(e.KeyCode);
            SignalChange();
        }
        void OnKeyUp(object sender, KeyEventArgs e)
        {
            m_keyboard.SignalKeyUp(e.KeyCode);
            SignalChange();
        }
        void OnKeyPress(object sender, KeyPressEventArgs e)
        {
            m_keyboard.SignalKeyPress(e.KeyChar);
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
            // Copying to a local keeps the null check and the call on the same delegate, even if a
            // handler unsubscribes in between.
            var ch = Changed;
            if (ch != null) ch(this, EventArgs.Empty);
        }

        #endregion

        #region Properties

        public bool IsConnected
        {
            get { return m_connected; }
        }

        #endregion
    }
}
