using System.Collections.Generic;

namespace Jallador.Runtime
{
    /// <summary>
    /// The key events: one begin/end event kind per key code, and the characters typed.
    /// </summary>
    public static class KeyEvents
    {
        private static Dictionary<int, BeginEndEventDescription> s_keys = new Dictionary<int, BeginEndEventDescription>();

        /// <summary>A character typed.</summary>
        public static readonly EventDescription<char> KeyPress = new EventDescription<char>("Key.Press");

        /// <summary>
        /// The event kind of the key with the given code (a WinForms key code); always the same object per code.
        /// </summary>
        public static BeginEndEventDescription Get(int keyCode)
        {
            lock (s_keys)
            {
                BeginEndEventDescription description;
                if (!s_keys.TryGetValue(keyCode, out description))
                    s_keys[keyCode] = description = new BeginEndEventDescription("Key." + (Keys)keyCode);
                return description;
            }
        }

        /// <summary>
        /// The event kind of the key.
        /// </summary>
        public static BeginEndEventDescription Get(Keys key)
        {
            return Get((int)key);
        }
    }
}
