/*
 * Holds a keyboard snapshot: which keys are held, which keys changed, and the characters typed
 * since the last accumulation reset. Each Signal method updates that state, queues the matching
 * KeyDown, KeyUp or KeyPress handler on StateManager.CQ instead of calling it directly, then
 * raises Changed at once. Init, DeepClone and SetFrom copy through InternalSet into fresh
 * collections, so a copy and its source do not share them. ResetAccumulatedState clears only the
 * changed keys and typed text, leaving held keys in place.
 */
using Jallador.Base;
using Jallador.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Keys = System.Windows.Forms.Keys;

namespace Jallador.State
{
    /// <summary>
    /// Key is set only for KeyDown and KeyUp, and KeyChar only for KeyPress.
    /// </summary>
    public class KeyboardArgs : EventArgs
    {
        public Keyboard Keyboard;
        public Keys Key;
        public char KeyChar;
    }

    public class Keyboard : IStateWithAccumulation, IState, Runtime.IGenerational
    {
        /// <summary>
        /// Raised by Update and SetFrom; callers compare Generation values to notice changes.
        /// </summary>
        int m_generation = 0;

        public event EventHandler<KeyboardArgs> KeyUp;
        public event EventHandler<KeyboardArgs> KeyDown;
        public event EventHandler<KeyboardArgs> KeyPress;

        public void SignalKeyDown(Keys k)
        {
            // Handlers are captured now; if none are attached at this point, nothing is queued for
            // this key.
            m_keys[k] = true;
            m_dKeys.Add(k);
            EnqueueEvent(this, KeyDown, new KeyboardArgs { Keyboard = this, Key = k });
            Update();
        }

        public void SignalKeyUp(Keys k)
        {
            m_keys[k] = false;
            m_dKeys.Add(k);
            EnqueueEvent(this, KeyUp, new KeyboardArgs { Keyboard = this, Key = k });
            Update();
        }

        public void SignalKeyPress(char keyChar)
        {
            m_keyChars += keyChar;
            EnqueueEvent(this, KeyPress, new KeyboardArgs { Keyboard = this, KeyChar = keyChar });
            Update();
        }

        /// <summary>
        /// Keys never signalled are absent from m_keys and read as not pressed.
        /// </summary>
        Dictionary<Keys, bool> m_keys = new Dictionary<Keys, bool>();
        /// <summary>
        /// Keeps duplicates: pressing and releasing A adds A twice.
        /// </summary>
        List<Keys> m_dKeys = new List<Keys>();
        string m_keyChars = string.Empty;

        /// <summary>
        /// Lazy, so it reflects m_keys when enumerated, not when the property is read.
        /// </summary>
        public IEnumerable<Keys> KeysPressed
        {
            get
            {
                foreach (var kvp in m_keys)
                {
                    if (kvp.Value)
                    {
                        yield return kvp.Key;
                    }
                }
            }
        }

        public string KeyChars
        {
            get
            {
                return m_keyChars;
            }
        }

        public bool IsKeyPressed(Keys k)
        {
            bool pressed;
            // TryGetValue leaves pressed false for an unknown key.
            this.m_keys.TryGetValue(k, out pressed);
            return pressed;
        }

        /// <summary>
        /// Releases the key without queueing a KeyUp event.
        /// </summary>
        public void ClearKey(Keys k)
        {
            m_keys[k] = false;
            m_dKeys.Add(k);
            Update();
        }

        /// <summary>
        /// Either the key code or the modifier flag may have been signalled as a key, so both are
        /// checked.
        /// </summary>
        public bool IsCtrlPressed 
        {
            get
            {
                return IsKeyPressed(Keys.ControlKey) || IsKeyPressed(Keys.Control);
            }
        }

        public bool IsAltPressed
        {
            get
            {
                return IsKeyPressed(Keys.Alt) || IsKeyPressed(Keys.Menu);
            }
        }

        public bool IsShiftPressed
        {
            get
            {
                return IsKeyPressed(Keys.ShiftKey) || IsKeyPressed(Keys.Shift);
            }
        }

        /// <summary>
        /// Replaces the collections rather than clearing them and queues no key events.
        /// </summary>
        public void ResetAllKeys()
        {
            m_keys = new Dictionary<Keys, bool>();
            m_dKeys = new List<Keys>();
            m_keyChars = string.Empty;
            Update();
        }

        void EnqueueEvent<T>(object sender, EventHandler<T> eh, T args) where T : EventArgs
        {
            if (eh == null)
            {
                return;
            }
            // The handler runs only when the queue is processed, after this call returns.
            StateManager.CQ.Enqueue((s) => { eh(sender, args); });
        }

        void Update()
        {
            // Raised before Changed fires, so handlers see the new Generation.
            m_generation++;

            var c = Changed;
            if (c != null)
            {
                c(this, new StateChangedEventArgs(this));
            }
        }

        #region IStateWithAccumulation

        /// <summary>
        /// Neither raises the generation nor fires Changed.
        /// </summary>
        public void ResetAccumulatedState()
        {
            m_dKeys.Clear();
            m_keyChars = string.Empty;
        }

        #endregion

        #region IState

        /// <summary>
        /// A value that is not a Keyboard is ignored, and Changed is not fired.
        /// </summary>
        public void Init(object value)
        {
            var m = value as Keyboard;
            if (m != null)
            {
                InternalSet(m, this);
            }
        }

        public IState DeepClone()
        {
            var o = new Keyboard();
            InternalSet(this, o);
            return o;
        }

        public void SetFrom(IState other, bool fireChanged)
        {
            var m = other as Keyboard;
            if (m != null)
            {
                InternalSet(m, this);
            }
            // Raised even when other is not a Keyboard and nothing was copied.
            m_generation++;
            if (fireChanged)
            {
                var c = Changed;
                if (c != null)
                {
                    c(this, new StateChangedEventArgs(this));
                }
            }
        }

        void InternalSet(Keyboard from, Keyboard to)
        {
            to.m_keys = new Dictionary<Keys,bool>(from.m_keys);
            to.m_dKeys = new List<Keys>(from.m_dKeys);
            to.m_keyChars = from.m_keyChars;
        }

        public event EventHandler<StateChangedEventArgs> Changed;

        #endregion

        #region IGenerational

        public int Generation { get { return m_generation; } }

        #endregion
    }
}
