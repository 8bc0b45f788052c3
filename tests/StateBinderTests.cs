/*
 * Checks the WinForms binders that tie a set of states to one control. A binder shows the common
 * value when all of its states agree and a marker otherwise (a "<multiple>" text, an indeterminate
 * or empty choice, a zero value), and it writes a user edit to every state. The facts drive
 * controls by setting properties or by raising their protected On... methods through Raise. Later
 * facts cover the keyboard and mouse binders, BinderManager, and the binders that DefaultBinders
 * and EditableInstanceBinder build for editable instances.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Jallador.Math;
using Jallador.SceneGraph;
using Jallador.State;
using Xunit;

namespace Jallador.Tests
{
    using Control = System.Windows.Forms.Control;

    public class StateBinderTests
    {
        /// <summary>
        /// Exposes the protected OnColorPicked so the fact can pick a color as a user would.
        /// </summary>
        class Picker : ColorPickerControl { public void Pick(C4b c) { OnColorPicked(c); } }

        /// <summary>
        /// States hold the plain numbers 10, 20 and 30, which the drop-down binder maps to these
        /// members.
        /// </summary>
        enum Level { Low = 10, Mid = 20, High = 30 }

        class EditorPanel : IUISubControlProvider
        {
            public Dictionary<string, object> Controls = new Dictionary<string, object>();
            public bool SyncImmediately { get; set; }
            public event EventHandler Saved;
            /// <summary>
            /// Returns null for a name that has no control.
            /// </summary>
            public object GetControl(string name) { object c; Controls.TryGetValue(name, out c); return c; }
            /// <summary>
            /// Raises Saved directly, so the binders created for this panel must have subscribed
            /// before Save is called.
            /// </summary>
            public void Save() { Saved(this, EventArgs.Empty); }
        }

        /// <summary>Raises a control event the way WinForms does, through its protected On... method.</summary>
        static void Raise(Control control, string method, EventArgs e)
        {
            // The method is looked up by its exact argument type, so the event args must match the
            // On... parameter, for example KeyEventArgs for OnKeyDown.
            typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { e.GetType() }, null).Invoke(control, new object[] { e });
        }

        static ValueState<T>[] Two<T>(T a, T b)
        {
            return new[] { new ValueState<T> { Value = a }, new ValueState<T> { Value = b } };
        }

        [Fact]
        public void BinderShowsTheCommonValueOfItsStatesAndWritesEditsToAll()
        {
            var states = Two(1.5, 1.5);
            var upDown = new NumericUpDown();
            // The field spec gives minimum 0, maximum 10, increment 0.5 and one decimal place, as
            // the next assertion reads back.
            var binder = new WinFormsNumericUpDownBinder(states, new FieldSpec(null) { Minimum = 0, Maximum = 10, Step = 0.5, DecimalPlaces = 1 }, upDown);
            int changed = 0;
            binder.Changed += (s, e) => changed++;
            Assert.Equal(new[] { 1.5m, 10m, 0.5m, 1m }, new[] { upDown.Value, upDown.Maximum, upDown.Increment, upDown.DecimalPlaces });

            upDown.Value = 3;
            Assert.Equal(new[] { 3.0, 3.0 }, states.Select(s => s.Value));
            states[1].Value = 4;
            binder.TransferStateOut();
            // The states now hold 3 and 4, so the control shows 0 in gray.
            Assert.Equal(0, upDown.Value);
            Assert.Equal(Color.Gray, upDown.ForeColor);
            upDown.Value = 2;
            Assert.Equal(new[] { 2.0, 2.0 }, states.Select(s => s.Value));
            // Only the two user edits, to 3 and to 2, raised Changed; TransferStateOut did not.
            Assert.Equal(2, changed);

            var prices = Two(1.25m, 1.25m);
            var priceBox = new NumericUpDown();
            new WinFormsNumericUpDownBinder(prices, new FieldSpec(null) { Minimum = 0, Maximum = 10, Step = 0.25, DecimalPlaces = 2 }, priceBox);
            Assert.Equal(2, priceBox.DecimalPlaces);
            // A decimal state is shown with the two decimal places from the spec.
            Assert.Equal(1.25m.ToString("F2"), priceBox.Text);
        }

        [Fact]
        public void TextBindersShowMultipleForDifferingStatesAndWriteOnReturnOrLeave()
        {
            var numbers = Two(1, 2);
            var box = new TextBox();
            new WinFormsTextBoxBinder(numbers, null, box);
            Assert.Equal("<multiple>", box.Text);
            // With the "<multiple>" text unchanged, Return writes nothing to the differing states.
            Raise(box, "OnKeyDown", new KeyEventArgs(Keys.Return));
            Assert.Equal(new[] { 1, 2 }, numbers.Select(s => s.Value));
            box.Text = "7";
            Raise(box, "OnKeyDown", new KeyEventArgs(Keys.Return));
            Assert.Equal(new[] { 7, 7 }, numbers.Select(s => s.Value));
            var vectors = Two(new V2i(1, 2), new V2i(1, 2));
            var other = new TextBox();
            new WinFormsTextBoxBinder(vectors, null, other);
            // The text is parsed as a V2i and written to both states when the box loses focus.
            other.Text = "[3, 4]";
            Raise(other, "OnLostFocus", EventArgs.Empty);
            Assert.Equal(new V2i(3, 4), vectors[1].Value);

            var label = new Label();
            var shown = new WinFormsLabelBinder(vectors, null, label);
            Assert.Equal("[3, 4]", label.Text);
            vectors[0].Value = new V2i(0, 0);
            // The label updates only after TransferStateOut.
            shown.TransferStateOut();
            Assert.Equal("<multiple>", label.Text);

            var files = new[] { new StringState { Value = "a.txt" }, new StringState { Value = "b.txt" } };
            var picker = new FilePickerControl();
            new WinFormsFilePickerBinder(files, new FieldSpec(null), picker);
            // The picker holds exactly one TextBox, which carries the path.
            var pathBox = picker.Controls.OfType<TextBox>().Single();
            Assert.Equal("<multiple>", pathBox.Text);
            pathBox.Text = "c.txt";
            Raise(pathBox, "OnLostFocus", EventArgs.Empty);
            Assert.Equal(new[] { "c.txt", "c.txt" }, files.Select(s => s.Value));
        }

        [Fact]
        public void ChoiceBindersShowUndefinedAndWriteTheChoice()
        {
            var flags = Two(true, false);
            var check = new CheckBox();
            var flag = new WinFormsCheckBoxBinder(flags, null, check);
            // States true and false show as indeterminate, and a click sets both to true.
            Assert.Equal(CheckState.Indeterminate, check.CheckState);
            Raise(check, "OnClick", EventArgs.Empty);
            Assert.Equal(new[] { true, true }, flags.Select(s => s.Value));
            flags[0].Value = false;
            flag.TransferStateOut();
            // Setting the state from code also writes through the binder to both states.
            check.CheckState = CheckState.Unchecked;
            Assert.Equal(new[] { false, false }, flags.Select(s => s.Value));

            var sizes = Two(1.5, 1.5);
            var track = new TrackBar();
            new WinFormsTrackBarBinder(sizes, new FieldSpec(null) { Minimum = 0, Maximum = 5, Step = 0.5 }, track);
            // Track positions are the values times ten here: 1.5 shows as 15, the maximum 5 as 50,
            // the step 0.5 as tick 5, and position 20 writes 2.0.
            Assert.Equal(new[] { 0, 50, 5, 15 }, new[] { track.Minimum, track.Maximum, track.TickFrequency, track.Value });
            track.Value = 20;
            Assert.Equal(new[] { 2.0, 2.0 }, sizes.Select(s => s.Value));

            var levels = Two(10, 20);
            var combo = new ComboBox();
            var spec = new FieldSpec(null) { TypeName = typeof(Level).AssemblyQualifiedName };
            var choice = new WinFormsDropDownBinder(levels, spec, combo);
            // The states 10 and 20 differ, so nothing is selected; index 2 then writes 30 to both.
            Assert.Equal(-1, combo.SelectedIndex);
            combo.SelectedIndex = 2;
            Assert.Equal(new[] { 30, 30 }, levels.Select(s => s.Value));
            choice.ReplaceStates(Two(20, 20), spec);
            Assert.Equal(new object[] { Level.Low, Level.Mid, Level.High }, combo.Items.Cast<object>());
            // After replacing the states with two equal ones, the list shows the enum members and
            // selects the one whose value is 20.
            Assert.Equal(Level.Mid, combo.SelectedItem);
        }

        [Fact]
        public void PickerBindersShowUndefinedAndWriteUserEdits()
        {
            var colors = Two(C4b.White, new C4b(255, 0, 0, 255));
            var picker = new Picker();
            new WinFormsColorPickerBinder(colors, null, picker);
            // Differing colors show as black; a pick writes the whole color, so both states end up
            // with blue 255.
            Assert.Equal(C4b.Black, picker.Color);
            picker.Pick(new C4b(0, 0, 255, 255));
            Assert.Equal(new[] { 255, 255 }, colors.Select(s => (int)s.Value.B));

            var vectors = Two(new V3d(1, 2, 3), new V3d(1, 2, 4));
            var vector = new VectorControl();
            new WinFormsVectorBinder(vectors, new FieldSpec(null) { Minimum = -5, Maximum = 5, VectorElementsEnabled = new[] { true, false, true } }, vector);
            // The child fields are reversed so that index 0 is the X field the fact edits and
            // index 1 the disabled Y field.
            var fields = vector.Controls.OfType<NumericUpDown>().Reverse().ToArray();
            Assert.Equal(V3d.OOO, vector.Value);
            Assert.True(fields[0].Enabled && !fields[1].Enabled && vector.Maximum == 5);
            fields[0].Value = 4;
            // The displayed vector was zero because the states differ, so editing X writes (4,0,0)
            // to both states, dropping their old Y and Z.
            Assert.Equal(new[] { new V3d(4, 0, 0), new V3d(4, 0, 0) }, vectors.Select(s => s.Value));

            var parts = new[] { new Part("b1"), new Part("b2") };
            var button = new Button();
            var pressed = new WinFormsButtonBinder(parts.GetEditableInstances().ToArray(), new FieldSpec(null) { ClickAction = i => ((Part)i).Count++ }, button);
            int changed = 0;
            pressed.Changed += (s, e) => changed++;
            Raise(button, "OnClick", EventArgs.Empty);
            Assert.Equal(new[] { 2, 2 }, parts.Select(p => p.Count));
            // One click runs the action on both instances but raises Changed only once.
            Assert.Equal(1, changed);
        }

        [Fact]
        public void KeyboardAndMouseBindersFollowControlEvents()
        {
            var control = new Control();
            var keyboard = new Keyboard();
            var mouse = new Mouse();
            new WinFormsKeyboardBinder(keyboard, control);
            new WinFormsMouseBinder(mouse, control);
            var events = new List<string>();
            keyboard.KeyDown += (s, e) => events.Add("down " + e.Key);

            Raise(control, "OnKeyDown", new KeyEventArgs(Keys.ControlKey));
            Raise(control, "OnKeyPress", new KeyPressEventArgs('x'));
            Raise(control, "OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, 3, 4, 0));
            Raise(control, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 5, 6, 0));
            Raise(control, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 5, 6, 120));
            Raise(control, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 5, 6, 120));
            Raise(control, "OnMouseClick", new MouseEventArgs(MouseButtons.Right, 1, 5, 6, 0));
            Raise(control, "OnMouseLeave", EventArgs.Empty);
            Assert.True(keyboard.IsCtrlPressed && mouse.RightButton);
            Assert.Equal("x", keyboard.KeyChars);
            Assert.Equal(new V2i(5, 6), mouse.Position);
            // Each wheel event adds 120, so two give 240.
            Assert.Equal(240, mouse.Wheel);
            // The key-down event is queued rather than raised at once; it reaches the handler only
            // when StateManager.CQ processes its commands.
            Assert.Empty(events);
            StateManager.CQ.ProcessCommands();
            Assert.Equal(new[] { "down ControlKey" }, events);

            // Clears the accumulated wheel; the button release then clears the right-button flag.
            mouse.ResetAccumulatedState();
            Raise(control, "OnMouseUp", new MouseEventArgs(MouseButtons.Right, 1, 5, 6, 0));
            Assert.True(mouse.Wheel == 0 && !mouse.RightButton);
        }

        [Fact]
        public void BinderManagerConnectsTransfersAndReplacesStates()
        {
            var manager = new BinderManager();
            var state = new ValueState<bool>();
            var check = new CheckBox();
            IBinder binder = new WinFormsCheckBoxBinder(new[] { state }, null, check);
            manager.Add(binder);
            manager.DisconnectAll();
            check.CheckState = CheckState.Checked;
            // While disconnected, control edits do not reach the state.
            Assert.False(state.Value);
            manager.ConnectAll();
            check.CheckState = CheckState.Unchecked;
            // The box is unchecked first so that checking it is a real change that fires while the
            // binder is connected.
            check.CheckState = CheckState.Checked;
            Assert.True(state.Value);
            state.Value = false;
            manager.TransferStateOutForAllBinders();
            Assert.False(check.Checked);

            var other = new ValueState<bool> { Value = true };
            Assert.True(binder.TryReplaceStates(new[] { other }, null));
            Assert.True(check.Checked);
            Assert.Same(other, binder.States.Single());
            // A state of another value type is refused, and the binder keeps its current state.
            Assert.False(binder.TryReplaceStates(new[] { new ValueState<int>() }, null));
            binder.Disconnect();
            Assert.False(((IBinderWithConnect)binder).IsConnected);
            manager.Remove(binder);
            Assert.Empty(manager.Items);
        }

        [Fact]
        public void InstanceEditorSyncsAtOnceOrOnSave()
        {
            // TrackBar has no registered binder, so of the panel's three controls only "Count" and
            // "On" get binders.
            DefaultBinders.RegisterMany(new Dictionary<Type, Type> { { typeof(NumericUpDown), typeof(WinFormsNumericUpDownBinder) }, { typeof(CheckBox), typeof(WinFormsCheckBoxBinder) } });
            var parts = new[] { new Part("e1"), new Part("e2") };
            var editables = parts.GetEditableInstances().ToArray();
            var spec = parts[0].Spec();
            var count = new NumericUpDown();
            var on = new CheckBox();
            var now = new EditorPanel { SyncImmediately = true, Controls = { { "Count", count }, { "On", on }, { "Size", new TrackBar() } } };
            var binders = DefaultBinders.CreateBindersForEditableInstanceAndCustomControl(editables, spec, now);
            Assert.Equal(2, binders.Count);
            // Created binders are registered in the global StateManager.Binders.
            Assert.DoesNotContain(null, StateManager.Binders.Items);
            count.Value = 5;
            on.CheckState = CheckState.Checked;
            Assert.True(parts.All(p => p.Count == 5 && p.On));

            var later = new EditorPanel { Controls = { { "Count", new NumericUpDown() } } };
            // This panel does not sync immediately, so its edit reaches the parts only when Save
            // raises Saved.
            binders.AddRange(DefaultBinders.CreateBindersForEditableInstanceAndCustomControl(editables, spec, later));
            ((NumericUpDown)later.Controls["Count"]).Value = 7;
            Assert.Equal(5, parts[1].Count);
            later.Save();
            Assert.Equal(7, parts[1].Count);
            // Removes the binders from the global registry so that later facts do not see them.
            binders.ForEach(b => b.RemoveGlobal());

            var panel = new EditableInstanceBinder(editables, spec, new Panel());
            var upDown = new NumericUpDown();
            panel.AddSubBinder("Count", new WinFormsNumericUpDownBinder(editables.Select(e => e.GetSubState<IState>("Count")), spec.GetFieldSpec("Count"), upDown));
            upDown.Value = 8;
            Assert.Equal(8, parts[0].Count);
            // With SaveButtonSync set, edits wait until the save button handler runs, so 9 appears
            // only after OnSaveButtonClicked.
            panel.ReplaceStates(editables, new InstanceSpec(spec) { ["SaveButtonSync"] = true });
            upDown.Value = 9;
            Assert.Equal(8, parts[0].Count);
            panel.OnSaveButtonClicked(null, EventArgs.Empty);
            Assert.Equal(9, parts[0].Count);
        }
    }
}
