/*
 * Checks a generic selection model and the binders that keep it in step with WinForms list
 * controls. The first test drives the model alone: the default selection, pruning when the items
 * change, the accumulated change flags, multi-selection and the shared count of Changed events and
 * Generation. The second test gives each binder a control on a shown form, calls Init, pushes
 * state into the control with TransferStateOut and then changes the control as a user would. It
 * then checks that the change reaches the model without any explicit transfer back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Jallador.Control;
using Xunit;

namespace Jallador.Tests
{
    public class ListSelectionTests
    {
        [Fact]
        public void SelectionFollowsTheItems()
        {
            // A selection built from items starts with the first item selected.
            var selection = new ListSelection<string>("a", "b", "c");
            int changed = 0;
            selection.Changed += (s, e) => changed++;
            Assert.Equal("a", selection.SelectedItem);

            // Changing the selection raises the SelectedItemsChanged flag, which stays up until
            // ResetAccumulatedState.
            selection.SelectedItem = "b";
            Assert.True(selection.SelectedItemsChanged);
            // The new items no longer hold "b", so the selection is dropped to null rather than
            // kept.
            selection.Items = new List<string> { "a", "c" };
            Assert.Null(selection.SelectedItem);
            Assert.True(selection.ItemsChanged);
            selection.ResetAccumulatedState();
            Assert.False(selection.ItemsChanged || selection.SelectedItemsChanged);

            // With multi-selection on, replacing the items keeps only the selected items that are
            // still present: from a and c, only c survives the switch to c and d.
            selection.MultiSelection = true;
            selection.SetSelectedItems(new List<string> { "a", "c" });
            selection.Items = new List<string> { "c", "d" };
            Assert.Equal(new[] { "c" }, selection.SelectedItems);
            selection.AddSelectedItem("d");
            selection.RemoveSelectedItem("c");
            Assert.Equal(new[] { "d" }, selection.SelectedItems);
            // The Changed count and Generation end at the same value, 7, after this sequence of
            // edits.
            Assert.Equal(7, changed);
            Assert.Equal(7, selection.Generation);
        }

        [Fact]
        public void ListBindersShowTheSelectionAndTakeTheUsersChoice()
        {
            // Disposing the form also disposes the controls added to it.
            using (var form = new Form())
            {
                var combo = new ComboBox();
                var list = new ListBox();
                var multi = new ListBox { SelectionMode = SelectionMode.MultiExtended };
                var checks = new CheckedListBox();
                var radios = new[] { new RadioButton(), new RadioButton(), new RadioButton() };
                form.Controls.AddRange(new System.Windows.Forms.Control[] { combo, list, multi, checks });
                form.Controls.AddRange(radios);
                // The form is shown so the controls have handles while the binders work on them.
                form.Show();

                var comboState = new ListSelection<string>("a", "b", "c");
                var comboBinder = new ListSelectionComboBoxBinder<string>();
                comboBinder.Init(comboState, combo);
                // Model changes made after Init reach the combo box only when TransferStateOut
                // runs, which also fills in all three items.
                comboState.SelectedItem = "b";
                comboBinder.TransferStateOut();
                Assert.Equal(3, combo.Items.Count);
                Assert.Equal("b", combo.SelectedItem);
                // Setting the control's selection updates the model at once, so the binder follows
                // the control's own change events.
                combo.SelectedItem = "c";
                Assert.Equal("c", comboState.SelectedItem);

                var listState = new ListSelection<string>("a", "b", "c");
                var listBinder = new ListSelectionListBoxBinder<string>();
                listBinder.Init(listState, list);
                listBinder.TransferStateOut();
                Assert.Equal("a", list.SelectedItem);
                list.SelectedItem = "c";
                Assert.Equal("c", listState.SelectedItem);

                var multiState = new ListSelection<string>("a", "b", "c");
                var multiBinder = new ListSelectionListBoxBinder<string>();
                // Init against a ListBox in MultiExtended mode turns on the model's
                // multi-selection.
                multiBinder.Init(multiState, multi);
                Assert.True(multiState.MultiSelection);
                multiState.SetSelectedItems(new List<string> { "a", "c" });
                multiBinder.TransferStateOut();
                Assert.Equal(new[] { "a", "c" }, multi.SelectedItems.Cast<string>());
                // Removing an item from the control's selection removes it from the model as well.
                multi.SelectedItems.Remove("a");
                Assert.Equal(new[] { "c" }, multiState.SelectedItems);

                var checkState = new ListSelection<string>("a", "b", "c");
                var checkBinder = new ListSelectionCheckedListBoxBinder<string>();
                checkBinder.Init(checkState, checks);
                checkBinder.TransferStateOut();
                Assert.Equal(new[] { "a" }, checks.CheckedItems.Cast<string>());
                // In single-selection mode, checking c and then unchecking a leaves c as the only
                // selected item.
                checks.SetItemChecked(2, true);
                checks.SetItemChecked(0, false);
                Assert.Equal("c", checkState.SelectedItem);
                checkBinder.TransferStateOut();
                Assert.Equal(new[] { "c" }, checks.CheckedItems.Cast<string>());
                // With multi-selection on, the three check changes below advance Generation by
                // exactly three and leave only c selected.
                checkState.MultiSelection = true;
                checkBinder.TransferStateOut();
                int generation = checkState.Generation;
                checks.SetItemChecked(0, true);
                checks.SetItemChecked(2, true);
                checks.SetItemChecked(0, false);
                Assert.Equal(new[] { "c" }, checkState.SelectedItems);
                Assert.Equal(generation + 3, checkState.Generation);

                var radioState = new ListSelection<string>("a", "b", "c");
                var radioBinder = new ListSelectionRadioButtonsBinder<string>();
                radioBinder.Init(radioState, radios);
                radioState.SelectedItem = "b";
                // TransferStateOut writes the item texts onto the radio buttons in order and
                // checks only the one for the selected item.
                radioBinder.TransferStateOut();
                Assert.Equal(new[] { "a", "b", "c" }, radios.Select(r => r.Text));
                Assert.Equal(new[] { false, true, false }, radios.Select(r => r.Checked));
                // Checking a radio button selects the item at its index.
                radios[2].Checked = true;
                Assert.Equal("c", radioState.SelectedItem);
            }
        }
    }
}
