/*
 * Checks that the WinForms binders carry values in both directions between state objects and
 * controls. Create asks the binder manager singleton for the control and binder registered for a
 * state type, and BothWays runs the common round trip. That round trip shows the control in a
 * form, initialises the binder, pushes a state value out, then edits the control and expects the
 * new value and a change flag in the state. The remaining tests cover binders built by hand and
 * edge cases: a picker with no date, the text box's rounded display, the upper limit of the long
 * range and a toggle button.
 */
using System;
using System.Windows.Forms;
using Jallador.Control;
using Jallador.Math;
using Xunit;

namespace Jallador.Tests
{
    using Control = System.Windows.Forms.Control;

    public class BinderTests
    {
        /// <summary>Binds state and control; a state value reaches the control, a control value the state.</summary>
        static void BothWays<T>(IState state, Control control, IUserInterfaceStateBinder binder,
            T toControl, Func<T> readControl, Action writeControl, T fromControl)
        {
            using (var form = new Form())
            {
                // Shown in a form so the control has a handle before the binder is initialised.
                form.Controls.Add(control);
                form.Show();
                binder.Init(state, control);
                Assert.Same(state, binder.State);
                // The cast requires the state to be a SingleValueState of the same T as the values
                // passed in.
                var value = (SingleValueState<T>)state;
                value.Value = toControl;
                binder.TransferStateOut();
                Assert.Equal(toControl, readControl());
                // The change flag is reset first, so ValueChanged below can only come from the
                // control edit.
                value.ResetAccumulatedState();
                writeControl();
                Assert.Equal(fromControl, value.Value);
                Assert.True(value.ValueChanged);
            }
        }

        static IUserInterfaceStateBinder Create(Type stateType, out Control control)
        {
            object c;
            IUserInterfaceStateBinder binder;
            WinFormsBinderManager.Singleton.CreateControlAndBinder(stateType, out c, out binder);
            // The manager hands back the control as object, so this helper serves only WinForms
            // controls.
            control = (Control)c;
            return binder;
        }

        [Fact]
        public void ManagerCreatesTheRegisteredControlAndBinder()
        {
            var info = WinFormsBinderManager.Singleton.GetMatchingTypes(typeof(SingleValueState<double>));
            Assert.Equal(typeof(NumericUpDown), info.ControlType);
            // null means that no control is registered for the state type; BoolState is therefore
            // bound by hand in the scalar test.
            Assert.Null(WinFormsBinderManager.Singleton.GetMatchingTypes(typeof(BoolState)));

            Control control;
            var binder = Create(typeof(SingleValueState<double>), out control);
            var upDown = (NumericUpDown)control;
            // 1.5 goes out to the control, and 2.25M typed in is expected back as the double 2.25.
            BothWays(new SingleValueState<double>(), upDown, binder, 1.5, () => (double)upDown.Value, () => upDown.Value = 2.25M, 2.25);
        }

        [Fact]
        public void ScalarBindersKeepStateAndControlInSync()
        {
            Control c;
            var b = Create(typeof(SingleValueState<int>), out c);
            var i = (NumericUpDown)c;
            BothWays(new SingleValueState<int>(), i, b, 3, () => (int)i.Value, () => i.Value = 7, 7);

            b = Create(typeof(SingleValueState<long>), out c);
            var l = (NumericUpDown)c;
            BothWays(new SingleValueState<long>(), l, b, 3L, () => (long)l.Value, () => l.Value = 9, 9L);

            b = Create(typeof(SingleValueState<float>), out c);
            var f = (NumericUpDown)c;
            // 0.5 and 0.25 are exact in binary, so the decimal-to-float conversion can be compared
            // exactly.
            BothWays(new SingleValueState<float>(), f, b, 0.5f, () => (float)f.Value, () => f.Value = 0.25M, 0.25f);

            b = Create(typeof(SingleValueState<bool>), out c);
            var check = (CheckBox)c;
            BothWays(new SingleValueState<bool>(), check, b, true, () => check.Checked, () => check.Checked = false, false);

            var boolCheck = new CheckBox();
            // This binder and the text box and track bar binders below are built directly rather
            // than through the manager.
            BothWays(new BoolState(), boolCheck, new BoolStateCheckBoxBinder(), true, () => boolCheck.Checked, () => boolCheck.Checked = false, false);

            b = Create(typeof(SingleValueState<string>), out c);
            var text = (TextBox)c;
            BothWays(new SingleValueState<string>(), text, b, "state", () => text.Text, () => text.Text = "typed", "typed");

            var doubleText = new TextBox();
            // The text is parsed with the invariant culture, so "3.75" reads as 3.75 whatever the
            // test machine's culture.
            BothWays(new SingleValueState<double>(), doubleText, new DoubleTextBoxBinder(), 2.5, () => double.Parse(doubleText.Text, System.Globalization.CultureInfo.InvariantCulture), () => doubleText.Text = "3.75", 3.75);

            // The track bar's range of 0 to 10 must contain both values used.
            var track = new TrackBar { Minimum = 0, Maximum = 10 };
            BothWays(new SingleValueState<double>(), track, new DoubleTrackBarBinder(), 4.0, () => (double)track.Value, () => track.Value = 6, 6.0);

            b = Create(typeof(SingleValueState<Fraction>), out c);
            var picker = (FractionPicker)c;
            BothWays(new SingleValueState<Fraction>(), picker, b, new Fraction(1, 3), () => picker.Value, () => picker.Value = new Fraction(2, 5), new Fraction(2, 5));

            b = Create(typeof(SingleValueState<DateTime>), out c);
            var date = (DateTimePicker)c;
            var day = new DateTime(2020, 5, 17, 10, 30, 0);
            // The state starts at a non-default date, because a DateTimePicker cannot show
            // DateTime.MinValue.
            BothWays(new SingleValueState<DateTime> { Value = new DateTime(2001, 1, 1) }, date, b, day, () => date.Value, () => date.Value = day.AddDays(1), day.AddDays(1));
        }

        [Fact]
        public void DateTimePickerBinderKeepsTheGivenStateWhenItHoldsNoDate()
        {
            Control c;
            var binder = Create(typeof(SingleValueState<DateTime>), out c);
            var state = new SingleValueState<DateTime>();
            // The state holds DateTime.MinValue, which the picker cannot show. Init is expected to
            // keep the same state instance but move its value off MinValue.
            binder.Init(state, c);
            Assert.Same(state, binder.State);
            Assert.NotEqual(DateTime.MinValue, state.Value);
            var day = new DateTime(2021, 3, 4, 5, 6, 0);
            ((DateTimePicker)c).Value = day;
            Assert.Equal(day, state.Value);
        }

        [Fact]
        public void DoubleTextBoxKeepsTheStatesDigitsAndShowsItAfterAnEdit()
        {
            var text = new TextBox();
            var other = new Button();
            var state = new SingleValueState<double>();
            using (var form = new Form())
            {
                form.Controls.Add(text);
                form.Controls.Add(other);
                form.Show();
                var binder = new DoubleTextBoxBinder();
                binder.Init(state, text);
                state.Value = 1.2345;
                binder.TransferStateOut();
                // The display rounds to two decimals, while the state keeps all of its digits.
                Assert.Equal("1.23", text.Text);
                Assert.Equal(1.2345, state.Value);

                text.Focus();
                // A focused, modified text is read into the state instead of being overwritten by
                // it.
                text.Text = "3.75";
                text.Modified = true;
                binder.TransferStateOut();
                Assert.Equal(3.75, state.Value);
                other.Focus();
                state.Value = 4.5678;
                binder.TransferStateOut();
                // Once focus has moved away, the state is shown again in rounded form.
                Assert.Equal("4.57", text.Text);
                text.Focus();
                // Focusing without an edit must not write the rounded text back into the state.
                binder.TransferStateOut();
                Assert.Equal(4.5678, state.Value);
            }
        }

        [Fact]
        public void LongUpDownStopsAtTheEndOfTheLongRange()
        {
            Control c;
            var binder = Create(typeof(SingleValueState<long>), out c);
            var upDown = (NumericUpDown)c;
            var state = new SingleValueState<long>();
            binder.Init(state, upDown);
            // Setting long.MaxValue succeeds and UpButton leaves the value there. This means the
            // control's maximum is exactly long.MaxValue, so no value beyond the long range
            // reaches the state.
            upDown.Value = long.MaxValue;
            upDown.UpButton();
            Assert.Equal(long.MaxValue, state.Value);
            Assert.Equal(long.MaxValue, upDown.Value);
        }

        [Fact]
        public void ToggleButtonFlipsTheState()
        {
            var button = new Button();
            var state = new SingleValueState<bool>();
            using (var form = new Form())
            {
                form.Controls.Add(button);
                form.Show();
                new BoolButtonToggleBinder().Init(state, button);
                // Each click flips the state: false, then true, then false again.
                button.PerformClick();
                Assert.True(state.Value);
                button.PerformClick();
                Assert.False(state.Value);
            }
        }
    }
}
