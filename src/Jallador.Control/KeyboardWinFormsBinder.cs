/*
 * Feeds keyboard events from either a Windows Forms control or a WPF control into a Keyboard
 * state. Each constructor stores the keyboard and the control, then subscribes to key-down, key-up
 * and character events. WPF keys are turned into virtual-key codes and cast to the Windows Forms
 * Keys enum, so both constructors signal the same key type. TransferStateOut does nothing, since
 * data flows only from the control to the state.
 */
using Jallador.Runtime;
using System;
using Controls = System.Windows.Controls;
using WFControls = System.Windows.Forms;

namespace Jallador.Control
{
    [RegisterTypeInfo]
    public class KeyboardWinFormsBinder : IStateBinder
    {
        private Keyboard m_keyboard;
        private object m_control;

        public KeyboardWinFormsBinder()
        { }

        public KeyboardWinFormsBinder(Keyboard keyboard, WFControls.Control controlledBy)
        {
            m_keyboard = keyboard;
            m_control = controlledBy;
            controlledBy.KeyDown += 
                (sender, e) => m_keyboard.SignalKeyDown(e.KeyCode);
            controlledBy.KeyUp +=
                (sender, e) => m_keyboard.SignalKeyUp(e.KeyCode);
            controlledBy.KeyPress +=
                (sender, e) => m_keyboard.SignalKeyPress(e.KeyChar);
        }

        public KeyboardWinFormsBinder(Keyboard keyboard, Controls.Control controlledBy)
        {
            m_keyboard = keyboard;
            m_control = controlledBy;
            controlledBy.KeyDown += 
                (sender, e) => m_keyboard.SignalKeyDown((WFControls.Keys)System.Windows.Input.KeyInterop.VirtualKeyFromKey(e.Key));
            controlledBy.KeyUp +=
                (sender, e) => m_keyboard.SignalKeyUp((WFControls.Keys)System.Windows.Input.KeyInterop.VirtualKeyFromKey(e.Key));
            // WPF text input can carry several characters at once, so each character is signalled
            // as its own key press.
            controlledBy.TextInput +=
                (sender, e) => { foreach (char c in e.Text) m_keyboard.SignalKeyPress(c); };
        }

        public IState State
        {
            get { return m_keyboard; }
        }

        public void TransferStateOut()
        {
        }
    }
}
