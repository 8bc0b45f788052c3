/*
 * Tracks the mouse and keyboard state of one WinForms control. The constructor subscribes to the
 * control's events and Dispose unsubscribes them. The handlers write the current and previous
 * positions, the button flags with their press positions, the last wheel delta and a key
 * dictionary. The properties read these back either in pixels or, in the F variants, divided by
 * the control size. While a button is held, MouseMove can warp the cursor away from the
 * screen-clip border, shifting the stored positions so deltas stay continuous. Cursor hiding keeps
 * a counter that balances the platform's nested Hide/Show calls, and sensitivity is kept both
 * directly and as its log2.
 */
using System;
using System.Collections.Generic;
using System.Drawing;


using Jallador.Math;

namespace Jallador.Rendering
{
    using System.Windows.Forms;
    public class ControllerState : IDisposable
    {
        Control m_ctrl;

        /// <summary>
        /// m_lastPos is the position before the most recent MouseMove, so Delta is the motion of
        /// that one event; both are set equal on a press.
        /// </summary>
        V2i m_pos = V2i.Zero;
        V2i m_lastPos = V2i.Zero;

        bool m_leftMouseDown = false;
        /// <summary>
        /// Press positions are kept after the button is released, so the Left/Middle/Right delta
        /// properties still compute from the last press.
        /// </summary>
        V2i m_leftMouseDownPos = V2i.Zero;

        bool m_middleMouseDown = false;
        V2i m_middleMouseDownPos = V2i.Zero;

        bool m_rightMouseDown = false;
        V2i m_rightMouseDownPos = V2i.Zero;

        /// <summary>
        /// Holds the delta of the latest wheel event only, not a running sum; consumers can clear
        /// it through the WheelClicks setter.
        /// </summary>
        int m_mouseWheelClicks = 0;

        /// <summary>
        /// Keys that never had an event are absent, and IsKeyPressed reports them as released.
        /// </summary>
        Dictionary<Keys, bool> m_keys;

        double m_sensitivity = 1.0;

        ICamera m_camera;

        #region Construction

        /// <summary>
        /// Only the control is checked for null; camera and viewTrafo are stored as given. The
        /// control keeps references to these handlers until Dispose is called.
        /// </summary>
        public ControllerState(Control c, ICamera camera, ControllableViewTrafo viewTrafo)
        {
            if (c == null)
                throw new Exception("Control c == null");

            m_ctrl = c;
            m_camera = camera;

            m_ctrl.MouseDown += MouseDown;
            m_ctrl.MouseMove += MouseMove;
            m_ctrl.MouseUp += MouseUp;
            m_ctrl.MouseWheel += MouseWheel;
            m_ctrl.KeyDown += KeyDown;
            m_ctrl.KeyUp += KeyUp;
            m_ctrl.LostFocus += OnLostFocus;

            m_keys = new Dictionary<Keys, bool>();

            m_viewTrafo = viewTrafo;
        }

        #endregion

        #region Fields

        public V2i ControlSize
        {
            get
            {
                return new V2i(m_ctrl.Width, m_ctrl.Height);
            }
        }

        V2d InvSize
        {
            get
            {
                // Reciprocal of the control size, used to normalise pixel values: for an 800 x 600
                // control, PosF of pixel (400, 300) is (0.5, 0.5).
                return 1.0 / new V2d(ControlSize);
            }
        }

        public bool MouseCursorHidingEnabled
        {
            get { return m_mouseCursorHidingEnabled; }
            set { m_mouseCursorHidingEnabled = value; }
        }

        public bool MouseCursorStopsAtScreenBorder
        {
            get { return m_mouseCursorStopsAtScreenBorder; }
            set { m_mouseCursorStopsAtScreenBorder = value; }
        }        

        public int Width
        {
            get { return m_ctrl.Width; }
        }

        public int Height
        {
            get { return m_ctrl.Height; }
        }

        public bool LeftMouseDown
        {
            get { return m_leftMouseDown; }
        }

        public bool MiddleMouseDown
        {
            get { return m_middleMouseDown; }
        }

        public bool RightMouseDown
        {
            get { return m_rightMouseDown; }
        }

        public bool MouseButtonDown
        {
            get { return m_leftMouseDown || m_middleMouseDown || m_rightMouseDown; }
        }

        public V2i Pos
        {
            get { return m_pos; }
        }

        public V2d PosF
        {
            get
            {
                return new V2d(m_pos) * InvSize;
            }
        }

        public V2i Delta
        {
            // Movement reported by the latest MouseMove; zero right after a press, because
            // MouseDown sets both positions to the same point.
            get { return m_pos - m_lastPos; }
        }

        public V2d DeltaF
        {
            get
            {
                return new V2d(m_pos - m_lastPos) * InvSize;
            }
        }

        public V2i LeftDownPos
        {
            get { return m_leftMouseDownPos; }
        }

        public V2d LeftDownPosF
        {
            get
            {
                return new V2d(m_leftMouseDownPos) * InvSize;
            }
        }

        public V2i MiddleDownPos
        {
            get { return m_middleMouseDownPos; }
        }

        public V2d MiddleDownPosF
        {
            get
            {
                return new V2d(m_middleMouseDownPos) * InvSize;
            }
        }

        public V2i RightDownPos
        {
            get { return m_rightMouseDownPos; }
        }

        public V2d RightDownPosF
        {
            get
            {
                return new V2d(m_rightMouseDownPos) * InvSize;
            }
        }

        public V2i LeftDelta
        {
            // Displacement from the last left press to the current position, computed whether or
            // not the button is still held.
            get { return m_pos - m_leftMouseDownPos; }
        }

        public V2d LeftDeltaF
        {
            get
            {
                return new V2d(m_pos - m_leftMouseDownPos) * InvSize;
            }
        }

        public V2i MiddleDelta
        {
            get { return m_pos - m_middleMouseDownPos; }
        }

        public V2d MiddleDeltaF
        {
            get
            {
                return new V2d(m_pos - m_middleMouseDownPos) * InvSize;
            }
        }

        public V2i RightDelta
        {
            get { return m_pos - m_rightMouseDownPos; }
        }

        public V2d RightDeltaF
        {
            get
            {
                return new V2d(m_pos - m_rightMouseDownPos) * InvSize;
            }
        }

        public int WheelClicks
        {
            get { return m_mouseWheelClicks; }
            set { m_mouseWheelClicks = value; }
        }

        #endregion

        #region Camera control

        public ICamera Camera
        {
            get { return m_camera; }
            set { m_camera = value; }
        }

        #endregion

        #region Keyboard control

        public bool IsKeyPressed(Keys k)
        {
            bool down = false;
            // TryGetValue leaves down false when the key has no entry.
            m_keys.TryGetValue(k, out down);
            return down;
        }

        public void ClearKey(Keys k)
        {
            // Forces the key to read as released until its next KeyDown, for example to consume a
            // press once.
            m_keys[k] = false;
        }

        #endregion

        #region Sensitivity

        public double Sensitivity
        {
            get { return m_sensitivity; }
            set
            {
                m_sensitivity = value;

                // Keeps the log2 form in step with the value: a sensitivity of 4 stores 2.
                m_log2ofSensitivity = m_sensitivity.Log2();

                Runtime.Report.Value("log2 of sensitivity", m_log2ofSensitivity.ToString("f2"));
                Runtime.Report.Value("sensitivity", m_sensitivity.ToString("f2"));
            }
        }

        /// <summary>
        /// Adding in log2 space scales the sensitivity: from log2 2 (sensitivity 4), a delta of +1
        /// gives 3 and a sensitivity of 8, and -1 gives 2. The fields start at log2 0 and 1.0,
        /// which agree.
        /// </summary>
        public void ChangeLog2ofSensitivity(double delta)
        {
            m_log2ofSensitivity += delta;

            m_sensitivity = m_log2ofSensitivity.PowerOfTwo();

            Runtime.Report.Value("log2 of sensitivity", m_log2ofSensitivity.ToString("f2"));
            Runtime.Report.Value("sensitivity", m_sensitivity.ToString("f2"));

        }

        #endregion

        #region Restricted cursor position

        /// <summary>
        /// Defaults to true, which leaves the cursor wrapping in MouseMove off until this is set
        /// false.
        /// </summary>
        bool m_mouseCursorStopsAtScreenBorder = true;

        #endregion

        #region Private control of event listeners

        private void MouseDown(object sender, MouseEventArgs e)
        {
            // Hides the cursor first (only if hiding is enabled) and records the screen position
            // that CursorShow later restores.
            CursorHide();
        
            // Setting both positions makes the first Delta after a press zero instead of a jump
            // from wherever the pointer last moved.
            m_lastPos = m_pos = new V2i(e.Location.X, e.Location.Y);

            // Other buttons, such as the X buttons, only update the position.
            switch (e.Button)
            {
                case MouseButtons.Left:
                    m_leftMouseDown = true;
                    m_leftMouseDownPos = m_pos;
                    break;
                case MouseButtons.Middle:
                    m_middleMouseDown = true;
                    m_middleMouseDownPos = m_pos;
                    break;
                case MouseButtons.Right:
                    m_rightMouseDown = true;
                    m_rightMouseDownPos = m_pos;
                    break;
            }
        }

        private void MouseUp(object sender, MouseEventArgs e)
        {
            switch (e.Button)
            {
                case MouseButtons.Left:
                    m_leftMouseDown = false;
                    break;
                case MouseButtons.Middle:
                    m_middleMouseDown = false;
                    break;
                case MouseButtons.Right:
                    m_rightMouseDown = false;
                    break;
            }

            // Once no button is held, m_lastPos is zeroed, so until the next move Delta equals
            // Pos.
            if (!MouseButtonDown) m_lastPos = V2i.Zero;

            // CursorShow moves the cursor back to where it was hidden, so the warps done during
            // the drag are not visible.
            CursorShow();
        }

        private void MouseMove(object sender, MouseEventArgs e)
        {
            // The previous position must be saved before the new one overwrites m_pos.
            m_lastPos = m_pos;

            m_pos = new V2i(e.Location.X, e.Location.Y);

            // Wrapping only happens during a drag, and only when border stopping is turned off.
            if (m_mouseCursorStopsAtScreenBorder == false && MouseButtonDown)
            {
                bool cursorPosNeedsCorrection = false;

                // Cursor.Clip is the screen rectangle the cursor is confined to, which is the
                // whole screen when no clip is set.
                var clip = Cursor.Clip;
                var halfWidth = clip.Width / 2;
                var halfHeight = clip.Height / 2;
                
                var modifiedCursorPosInScreenPixels = new V2i(Cursor.Position.X, Cursor.Position.Y);
                
                // Within 10 pixels of an edge, the cursor jumps half the clip size inward: with a
                // clip from 0 to 1920, X = 5 becomes 965. Each axis is checked on its own, so a
                // corner can shift both.
                if (modifiedCursorPosInScreenPixels.X < clip.Left + 10)
                {
                    modifiedCursorPosInScreenPixels.X += halfWidth;
                    cursorPosNeedsCorrection = true;
                }
                
                if (modifiedCursorPosInScreenPixels.Y < clip.Top + 10)
                {
                    modifiedCursorPosInScreenPixels.Y += halfHeight;
                    cursorPosNeedsCorrection = true;
                }
                
                if (modifiedCursorPosInScreenPixels.X > clip.Right - 10)
                {
                    modifiedCursorPosInScreenPixels.X -= halfWidth;
                    cursorPosNeedsCorrection = true;
                }
                
                if (modifiedCursorPosInScreenPixels.Y > clip.Bottom - 10)
                {
                    modifiedCursorPosInScreenPixels.Y -= halfHeight;
                    cursorPosNeedsCorrection = true;
                }
                
                // The cursor is only moved when at least one edge test fired.
                if (cursorPosNeedsCorrection) SetCursorPosition(modifiedCursorPosInScreenPixels);
            }
        }

        private void MouseWheel(object sender, MouseEventArgs e)
        {
            // This is an assignment, not a sum. WinForms reports wheel deltas in multiples of 120
            // per notch, so one notch gives 120, not 1.
            m_mouseWheelClicks = e.Delta;
        }

        private void KeyDown(object sender, KeyEventArgs e)
        {
            // Keys.Control, Keys.Shift and Keys.Alt are modifier flags, separate from ControlKey
            // and the like. They are rewritten from e.Modifiers on every key event, so they
            // reflect the modifier state at the latest event.
            m_keys[e.KeyCode] = true;
            m_keys[Keys.Control] = (e.Modifiers & Keys.Control) != 0;
            m_keys[Keys.Shift] = (e.Modifiers & Keys.Shift) != 0;
            m_keys[Keys.Alt] = (e.Modifiers & Keys.Alt) != 0;
        }

        private void KeyUp(object sender, KeyEventArgs e)
        {
            // On releasing Shift itself, e.KeyCode is ShiftKey and e.Modifiers no longer contains
            // Shift, so both entries become false.
            m_keys[e.KeyCode] = false;
            m_keys[Keys.Control] = (e.Modifiers & Keys.Control) != 0;
            m_keys[Keys.Shift] = (e.Modifiers & Keys.Shift) != 0;
            m_keys[Keys.Alt] = (e.Modifiers & Keys.Alt) != 0;
        }

        #endregion

        #region Cursor repositioning

        /// <summary>
        /// Shifts both stored positions by the same offset as the cursor jump, so Delta does not
        /// see the jump as motion. A MouseMove raised at the new location then measures from the
        /// shifted position.
        /// </summary>
        private void SetCursorPosition(V2i newCursorPosInScreenPixels)
        {
            var screenPos = new V2i(Cursor.Position.X, Cursor.Position.Y);
            // With the cursor at X = 5 warped to 965, delta.X is 960, which is added to m_pos and
            // m_lastPos alike.
            var delta = newCursorPosInScreenPixels - screenPos;
            m_lastPos += delta;
            m_pos += delta;
            
            Cursor.Position = new System.Drawing.Point(newCursorPosInScreenPixels.X, newCursorPosInScreenPixels.Y);
        }

        #endregion

        #region Cursor

        /// <summary>
        /// The platform counts Hide and Show calls, and m_cursorShowCount mirrors their net
        /// balance. The loop first undoes any outstanding shows, then one Hide leaves the count at
        /// -1: from 1, it hides once to reach 0, then hides again to reach -1.
        /// </summary>
        public void CursorHide()
        {
            if (!m_mouseCursorHidingEnabled) return;

            while (m_cursorShowCount > 0) { m_cursorShowCount--; Cursor.Hide(); }

            Cursor.Hide();
            m_cursorShowCount--;
            // The current position is captured so CursorShow can put the cursor back where it was
            // hidden.
            m_cursorCapturePosition = Cursor.Position;
        }

        public void CursorShow()
        {
            if (!m_mouseCursorHidingEnabled) return;

            // The cursor is restored before it becomes visible again.
            Cursor.Position = m_cursorCapturePosition;

            // Mirror of CursorHide: from -1 it shows once to reach 0, then shows again to reach 1,
            // so after a show the count is always 1.
            while (m_cursorShowCount < 0) { m_cursorShowCount++; Cursor.Show(); }

            Cursor.Show();
            m_cursorShowCount++;
        }

        Point m_cursorCapturePosition;
        int m_cursorShowCount = 0;
        bool m_mouseCursorHidingEnabled = false;

        /// <summary>
        /// With hiding disabled, the loop body runs once, clearing the buttons and m_lastPos, then
        /// breaks. With hiding enabled and a negative count, it also calls Show until the count
        /// reaches 0. With hiding enabled and a count of 0 or more, nothing changes.
        /// </summary>
        private void OnLostFocus(object sender, EventArgs e)
        {
            while (m_cursorShowCount < 0 || !m_mouseCursorHidingEnabled)
            {
                m_leftMouseDown = false;
                m_middleMouseDown = false;
                m_rightMouseDown = false;
                m_lastPos = V2i.Zero;
                if (!m_mouseCursorHidingEnabled) break;
                Cursor.Show();
                m_cursorShowCount++;
            }
        }

        #endregion

        #region Toward ControllableViewTrafo

        /// <summary>
        /// Only stored and exposed through the property; this class does not call into it.
        /// </summary>
        ControllableViewTrafo m_viewTrafo;

        public ControllableViewTrafo ControllableViewTrafo { get { return m_viewTrafo; } }

        /// <summary>
        /// Updated together with m_sensitivity by both the Sensitivity setter and
        /// ChangeLog2ofSensitivity.
        /// </summary>
        double m_log2ofSensitivity;       

        #endregion

        #region IDisposable implementation

        /// <summary>
        /// Detaches every handler the constructor attached, so the control no longer references
        /// this object. The cursor state is left unchanged.
        /// </summary>
        public void Dispose()
        {
            m_ctrl.MouseDown -= MouseDown;
            m_ctrl.MouseMove -= MouseMove;
            m_ctrl.MouseUp -= MouseUp;
            m_ctrl.MouseWheel -= MouseWheel;
            m_ctrl.KeyDown -= KeyDown;
            m_ctrl.KeyUp -= KeyUp;
            m_ctrl.LostFocus -= OnLostFocus;
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
