/*
 * Tests the input states and their start-up registration. A WinForms control drives a Keyboard
 * through KeyboardWinFormsBinder; the key state and typed chars update at once, but the keyboard
 * events wait on StateSet.CQ until its commands are processed. Other tests check that MouseArgs
 * takes a snapshot of a Mouse, that the "Dummy" global binder is registered, and that a game pad
 * keeps its Obj when reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Jallador.Control;
using Jallador.Control.Binders;
using Jallador.Math;
using Jallador.Runtime;
using Xunit;

namespace Jallador.Tests
{
    using Control = System.Windows.Forms.Control;
    using Keys = System.Windows.Forms.Keys;

    public class StateTests
    {
        /// <summary>
        /// Exposes the protected OnKey methods so tests can raise key events without a window or
        /// focus.
        /// </summary>
        class KeyControl : Control
        {
            public void Down(Keys keyData) { OnKeyDown(new KeyEventArgs(keyData)); }
            public void Up(Keys keyData) { OnKeyUp(new KeyEventArgs(keyData)); }
            public void Press(char c) { OnKeyPress(new KeyPressEventArgs(c)); }
        }

        [Fact]
        public void KeyboardFollowsTheKeysOfAControl()
        {
            var keyboard = new Keyboard();
            var control = new KeyControl();
            var binder = new KeyboardWinFormsBinder(keyboard, control);
            var events = new List<string>();
            keyboard.KeyDown += (s, e) => events.Add("down " + e.Key);
            keyboard.KeyUp += (s, e) => events.Add("up " + e.Key);
            keyboard.KeyPress += (s, e) => events.Add("press " + e.KeyChar);

            // The Shift modifier is stripped, so the key counts as A. The chars are recorded at
            // once, but no event is delivered until the command queue runs.
            control.Down(Keys.A | Keys.Shift);
            control.Press('A');
            Assert.True(keyboard.IsKeyPressed(Keys.A));
            Assert.Equal("A", keyboard.KeyChars);
            Assert.Empty(events);
            StateSet.CQ.ProcessCommands();
            Assert.Equal(new[] { "down A", "press A" }, events);

            control.Up(Keys.A);
            Assert.False(keyboard.IsKeyPressed(Keys.A));
            Assert.Empty(keyboard.KeysPressed);
            // Resetting the accumulated state clears the typed chars.
            keyboard.ResetAccumulatedState();
            Assert.Equal("", keyboard.KeyChars);
            StateSet.CQ.ProcessCommands();
            Assert.Equal("up A", events.Last());
        }

        [Fact]
        public void MouseArgsCopyTheMouse()
        {
            var mouse = new Mouse { Position = new V2d(3, 4), dPosition = new V2d(1, -1), Wheel = 2, dWheel = 1, RightButton = true };
            var args = new MouseArgs(mouse);
            // The args keep their copied values after the mouse resets its deltas to zero.
            mouse.ResetAccumulatedState();
            Assert.Equal(3, args.Position.X);
            Assert.Equal(-1, args.dPosition.Y);
            Assert.Equal(1, args.dWheel);
            Assert.True(args.RightButton && !args.LeftButton);
            Assert.Equal(0, mouse.dPosition.Y);
        }

        [Fact]
        public void DummyBinderIsRegisteredAtStart()
        {
            Assert.NotNull(Kernel.CQ);
            // Kernel.CQ is read first. The binder table is private, so it is read through
            // reflection.
            var binders = (Dictionary<string, Type>)typeof(StateSet)
                .GetField("m_globalBinders", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(StateSet.GlobalSet);
            Assert.Equal(typeof(GlobalDummyBinder), binders["Dummy"]);
        }

        [Fact]
        public void GamePadIsAState()
        {
            IState pad = new XBoxGamePad { Obj = "pad" };
            // Resetting the accumulated state leaves Obj untouched.
            pad.ResetAccumulatedState();
            Assert.Equal("pad", pad.Obj);
        }
    }
}
