/*
 * Tracks keyboard state that arrives through the Signal methods. A dictionary records whether each
 * key is down, a list records every key whose state was touched, and a string collects typed
 * characters. Subscribers are never called directly; each signal instead queues a delegate on
 * StateSet.CQ. ResetAccumulatedState clears the touched-key list and the typed characters but
 * keeps the up/down dictionary, so held keys stay pressed across resets.
 */
namespace Jallador.Control
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;

    public class Keyboard:IState
    {
        /// <summary>
        /// A key that was never signalled has no entry and reads as not pressed.
        /// </summary>
        Dictionary<Keys, bool> m_keys = new Dictionary<Keys, bool>();
        List<Keys> m_dKeys = new List<Keys>();

        string m_keyChars = string.Empty;


        public void SignalKeyDown(Keys k)
        {
            m_keys[k] = true;
            m_dKeys.Add(k);
            EnqueueEvent(this, KeyDown, new KeyboardArgs(){ Key = k });
        }

        public void SignalKeyUp(Keys k)
        {
            m_keys[k] = false;
            m_dKeys.Add(k);
            EnqueueEvent(this, KeyUp, new KeyboardArgs() { Key = k});
        }

        public void SignalKeyPress(char keyChar)
        {
            // Characters accumulate in arrival order until ResetAccumulatedState; for example,
            // pressing a then b gives "ab".
            m_keyChars += keyChar;
            EnqueueEvent(this, KeyPress, new KeyboardArgs() { KeyChar = keyChar});
        }

        /// <summary>
        /// All keys currently pressed down.
        /// </summary>
        public IEnumerable<Keys> KeysPressed
        {
            get
            {
                foreach (var kvp in m_keys)
                {
                    if (kvp.Value) yield return kvp.Key;
                }
            }
        }

        public string KeyChars
        {
            get { return m_keyChars; }
        }


        public bool IsKeyPressed(Keys k)
        {
            bool bRes;
            // TryGetValue leaves bRes false when the key has no entry.
            m_keys.TryGetValue(k, out bRes);
            return bRes;
        }


        /// <summary>
        /// Unlike SignalKeyUp, this queues no KeyUp event.
        /// </summary>
        public void ClearKey(Keys k)
        {
            m_keys[k] = false;
            m_dKeys.Add(k);
        }

        #region Events and EventQueue

        private void EnqueueEvent(object sender, EventHandler<KeyboardArgs> eh, KeyboardArgs args)
        {
            // With no subscribers nothing is queued. The handler is taken as it stands now, so
            // subscribers added before the queue runs do not receive this event.
            if (eh == null) return;
            StateSet.CQ.Enqueue(delegate(Jallador.Runtime.CommandQueue s) { eh(sender, args); });

        }

        public event EventHandler<KeyboardArgs> KeyUp;
        public event EventHandler<KeyboardArgs> KeyDown;
        public event EventHandler<KeyboardArgs> KeyPress;
        #endregion

        #region IState Members
        
        public void ResetAccumulatedState()
        {
            m_dKeys.Clear();
            m_keyChars = string.Empty;
        }

        public object Obj
        {
            get;
            set;
        }

        #endregion
    }
}
