/*
 * Tests the state layer: how DefaultStates picks a state type for a value, how value and
 * collection states count generations only on real changes, how a StateSet holds states weakly,
 * and how each instance gets one EditableInstance. It also covers how the kernel cycle orders
 * binder updates and keyboard events, how SyncLogger batches, undoes and redoes syncs, how a spec
 * repairs fields on sync, and how per-instance update notifications arrive. Several tests touch
 * shared globals (StateManager.Global, StateManager.Binders, SyncLogger.Global, the
 * DefaultUIControls registry). Most of them put back the handlers, binders and limits they change,
 * so that later tests start from the same conditions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Keys = System.Windows.Forms.Keys;
using Jallador.Runtime;
using Jallador.SceneGraph;
using Jallador.State;
using Jallador.Store;
using Xunit;

namespace Jallador.Tests
{
    /// <summary>
    /// The underlying numbers matter here: enum states are held as ValueState&lt;int&gt;, so Green
    /// reads back as 1 and writing 2 makes Blue.
    /// </summary>
    public enum Shade { Red, Green, Blue }

    /// <summary>An instance with a few fields; its spec keeps Count from going below zero.</summary>
    public class Part : Instance
    {
        /// <summary>
        /// Every field gets a value at construction, so the sub-states of an editable instance
        /// start from these values; Count 1 and Shade Red (0) are what the registry test reads
        /// back.
        /// </summary>
        public Part(string name) : base("Part", name) { Count = 1; Shade = Shade.Red; Size = 1.5; On = false; }
        /// <summary>
        /// Each property reads and writes a named field through Get&lt;T&gt; and the indexer, so
        /// the names must match the ones PartSpec lists.
        /// </summary>
        public int Count { get { return Get<int>("Count"); } set { this["Count"] = value; } }
        public Shade Shade { get { return Get<Shade>("Shade"); } set { this["Shade"] = value; } }
        public double Size { get { return Get<double>("Size"); } set { this["Size"] = value; } }
        public bool On { get { return Get<bool>("On"); } set { this["On"] = value; } }
    }

    public class PartSpec : InstanceSpec
    {
        /// <summary>
        /// Builds one FieldSpec per field name, in the order Count, Shade, Size, On.
        /// </summary>
        public PartSpec() { Fields = new[] { "Count", "Shade", "Size", "On" }.Select(n => new FieldSpec(this) { Name = n }).ToArray(); }

        /// <summary>
        /// Repair only clamps a negative Count to 0 and reports "Count" as the repaired field; any
        /// other state is left alone and gives an empty list. For example, a Count of -4 becomes 0
        /// and the result is ["Count"].
        /// </summary>
        public override IEnumerable<string> ValidateAndRepair(Instance instance, IEnumerable<string> changedFields)
        {
            var part = (Part)instance;
            if (part.Count >= 0) return Enumerable.Empty<string>();
            part.Count = 0;
            return new[] { "Count" };
        }
    }

    public class StateSystemTests
    {
        /// <summary>
        /// A minimal persistent type whose ForeignKeys yields nothing, so no other item is
        /// reachable from it.
        /// </summary>
        class Doc : PersistentInstance
        {
            public override IEnumerable<LazyRef> ForeignKeys { get { yield break; } }
        }

        /// <summary>
        /// Gives every document a fresh Guid as its instance name and calls Awake before the first
        /// field write.
        /// </summary>
        static PersistentInstance NewDoc(string title)
        {
            var doc = new Doc();
            doc.InstanceName = Guid.NewGuid().ToString();
            doc.Awake();
            doc["Title"] = title;
            return doc;
        }

        [Fact]
        public void DefaultStatesMakeTheStateOfAValue()
        {
            // Enums map to ValueState<int> holding the underlying number, and a type with no known
            // state, such as object, gives null.
            var count = (ValueState<int>)DefaultStates.CreateAndInit(3);
            Assert.Equal(1, ((ValueState<int>)DefaultStates.CreateAndInit(Shade.Green)).Value);
            Assert.IsType<StringState>(DefaultStates.CreateAndInit("x"));
            Assert.IsType<ArrayState<int>>(DefaultStates.CreateAndInit(new[] { 1 }));
            Assert.IsType<ListState<double>>(DefaultStates.CreateAndInit(new List<double>()));
            Assert.IsType<TagsState>(DefaultStates.CreateAndInit(new Tags()));
            Assert.IsType<EditableInstance>(DefaultStates.Create(typeof(Part)));
            Assert.Null(DefaultStates.Create(typeof(object)));

            var changes = new List<IState>();
            count.Changed += (s, e) => changes.Add(e.State);
            count.Value = 4;
            // Assigning the value the state already holds raises no Changed and leaves Generation
            // alone, so one event and generation 1 remain.
            count.Value = 4;
            Assert.Equal(new IState[] { count }, changes);
            Assert.Equal(1, count.Generation);

            // The clone is independent: setting it to 5 leaves the original at 4.
            var clone = (ValueState<int>)count.DeepClone();
            clone.Value = 5;
            Assert.Equal(4, count.Value);
            // With false, SetFrom copies the value without raising Changed but still bumps
            // Generation: 1 after the assignment, 2 here, 3 after the next SetFrom, which does
            // raise Changed.
            count.SetFrom(clone, false);
            Assert.Equal(5, count.Value);
            Assert.Single(changes);
            count.SetFrom(DefaultStates.CreateAndInit(6));
            Assert.Equal(2, changes.Count);
            Assert.True(count.ValueEquals(6) && count.Generation == 3);
        }

        [Fact]
        public void CollectionStatesOwnTheirValueAndCompareElementwise()
        {
            var source = new[] { 1, 2 };
            // CreateAndInit copies the array, so changing source[0] to 9 does not reach the state.
            // Assigning an equal array then compares element by element and counts as no change,
            // which leaves the generation at 0.
            var array = (ArrayState<int>)DefaultStates.CreateAndInit(source);
            source[0] = 9;
            array.Value = new[] { 1, 2 };
            Assert.Equal(0, array.Generation);
            var list = new ListState<string>();
            // SetValueCopy counts as exactly one change.
            list.SetValueCopy(new List<string> { "a" });
            Assert.True(list.ValueEquals(new List<string> { "a" }) && list.Generation == 1);

            var dict = new DictionaryState<string, int>();
            dict["a"] = 1;
            // Writing the same key and value again is not a change, so the generation stays at 1.
            dict["a"] = 1;
            Assert.Equal(1, dict.Generation);

            var tags = (TagsState)DefaultStates.CreateAndInit(new Tags(new[] { "b", "a" }));
            // Adding a tag already present is not a change.
            tags.Add("a");
            Assert.Equal(0, tags.Generation);
            // The formatted text is split on commas, trimmed, and empty entries are dropped,
            // giving a, c, b; this is generation 1 and the removal below is generation 2.
            tags.Formatted = "a, c,, b";
            Assert.Equal(new[] { "a", "c", "b" }, tags.Values);
            tags.Remove("c");
            Assert.True(tags.ContainsTag("b") && !tags.ContainsTag("c"));
            Assert.Equal(2, tags.Generation);
            // The remaining tags compare equal to a fresh state built from the same tags listed as
            // b, a.
            Assert.Equal(tags, new TagsState(new Tags(new[] { "b", "a" })));
        }

        /// <summary>
        /// The state is created on a separate thread that is joined, so no variable of the calling
        /// method can keep it reachable and the collector may reclaim it.
        /// </summary>
        static void AddUnreferenced(StateSet set, string name)
        {
            var thread = new Thread(() => set.Add(name, new ValueState<int>()));
            thread.Start();
            thread.Join();
        }

        [Fact]
        public void RegistryHoldsStatesWeaklyAndOneEditableInstancePerInstance()
        {
            var set = new StateManager().Local;
            var kept = new StringState();
            set.Add("kept", kept);
            AddUnreferenced(set, "gone");
            GC.Collect();
            GC.WaitForPendingFinalizers();
            // After a full collection, Cleanup drops the entry whose state has died, while the
            // strongly held one stays.
            set.Cleanup();
            Assert.Same(kept, set.Get("kept"));
            Assert.Equal(new IState[] { kept }, set.Items);
            Assert.False(set.Contains("gone"));
            set.Remove(kept);
            Assert.False(set.Contains(kept));

            var part = new Part("p1");
            var editable = part.GetEditableInstance();
            Assert.Same(editable, part.GetState());
            Assert.Same(part, editable.Instance);
            Assert.True(StateManager.Global.Contains(part));
            // A second Part with the same name gets an editable instance that wraps that second
            // part, not the first one.
            var again = new Part("p1");
            Assert.Same(again, again.GetEditableInstance().Instance);
            // Shade is also read as a ValueState<int>, so the defaults read as 1 and 0; a field
            // the instance lacks gives null.
            Assert.Equal(new[] { 1, 0 }, new[] { "Count", "Shade" }.Select(f => editable.GetSubState<ValueState<int>>(f).Value));
            Assert.Null(editable.GetSubState<IState>("Missing"));
        }

        [Fact]
        public void StateManagerRunsOnTheKernelCycle()
        {
            var keyboard = new Keyboard();
            keyboard.RegisterGlobal("keyboard");
            var state = new ValueState<bool>();
            var box = new CheckBox();
            var binder = new WinFormsCheckBoxBinder(new IState[] { state }, new FieldSpec(null), box);
            StateManager.Binders.Add(binder);
            var log = new List<string>();
            keyboard.KeyDown += (s, e) => log.Add("key down, box " + box.Checked);
            var form = new Form();
            int cycle = 0;
            Action<CommandQueue> step = null;
            // On the first cycle the key events and the state change are only signalled, so the
            // log still shows the box unchecked. On the second cycle the accumulated key chars are
            // empty again, and the form is closed to end Application.Run.
            step = q =>
            {
                if (cycle++ > 0) { log.Add("chars " + keyboard.KeyChars); form.Close(); return; }
                keyboard.SignalKeyDown(Keys.A);
                keyboard.SignalKeyPress('a');
                state.Value = true;
                log.Add("chars " + keyboard.KeyChars + ", box " + box.Checked);
                // Re-enqueuing the step runs it once more on the next kernel cycle.
                q.Enqueue(step);
            };
            Kernel.CQ.Enqueue(step);
            Kernel.Start(true);
            Application.Run(form);
            // The kernel, the binder and the keyboard are global, so they are removed for the
            // tests that follow.
            Kernel.Stop();
            binder.RemoveGlobal();
            StateManager.Global.Remove(keyboard);

            // KeyDown handlers run after the binder has pushed the state to the box, which is why
            // they already see the box checked.
            Assert.Equal(new[] { "chars a, box False", "key down, box True", "chars " }, log);
        }

        [Fact]
        public void SyncLoggerUndoesAndRedoesBatches()
        {
            var logger = SyncLogger.Global;
            Assert.Equal(10, logger.MaxUndoRedoCount);
            // Dropping the limit to zero and back gives empty stacks, which the later UndoCount of
            // 1 relies on.
            logger.MaxUndoRedoCount = 0;
            logger.MaxUndoRedoCount = 10;
            int undoChanged = 0, redoChanged = 0;
            EventHandler onUndo = (s, e) => undoChanged++, onRedo = (s, e) => redoChanged++;
            logger.UndoChanged += onUndo; logger.RedoChanged += onRedo;
            Part a = new Part("a"), b = new Part("b");
            EditableInstance ea = a.GetEditableInstance(), eb = b.GetEditableInstance();
            ea.GetSubState<ValueState<int>>("Count").Value = 2;
            ea.GetSubState<ValueState<int>>("Shade").Value = 2;
            eb.GetSubState<ValueState<bool>>("On").Value = true;
            // Syncing both editable instances together records a single batch: Count 2, Shade 2
            // (Blue) and On true.
            new IStateWithSync[] { ea, eb }.SyncAll();
            Assert.True(a.Count == 2 && a.Shade == Shade.Blue && b.On);
            Assert.Equal(1, logger.UndoCount);

            // Undo restores both parts and the sub-state. The counters trace as follows: the sync,
            // the undo and the redo each change the undo stack (3), while the undo and the redo
            // change the redo stack (2).
            logger.Undo();
            Assert.True(a.Count == 1 && a.Shade == Shade.Red && !b.On);
            Assert.Equal(1, ea.GetSubState<ValueState<int>>("Count").Value);
            Assert.Equal(1, logger.RedoCount);
            logger.Redo();
            Assert.True(a.Count == 2 && b.On && logger.UndoCount == 1 && logger.RedoCount == 0);
            Assert.True(undoChanged == 3 && redoChanged == 2);

            // Changes made inside ExecuteWithoutUndo are applied but not recorded, so UndoCount
            // stays at 1.
            logger.ExecuteWithoutUndo(() => { ea.GetSubState<ValueState<double>>("Size").Value = 3; ea.Sync(); });
            Assert.Equal(3, a.Size);
            Assert.Equal(1, logger.UndoCount);
            logger.UndoChanged -= onUndo; logger.RedoChanged -= onRedo;

            // the stacks keep the latest batches up to the limit
            logger.MaxUndoRedoCount = 2;
            // The three syncs record 2→3, 3→4 and 4→5; with a limit of 2 the first is dropped. Two
            // undos bring Count back to 3, and the third finds nothing to undo.
            foreach (var v in new[] { 3, 4, 5 }) { ea.GetSubState<ValueState<int>>("Count").Value = v; ea.Sync(); }
            Assert.Equal(2, logger.UndoCount);
            logger.Undo();
            logger.Undo();
            logger.Undo();
            Assert.Equal(3, a.Count);
            logger.MaxUndoRedoCount = 10;
        }

        [Fact]
        public void UndoRestoresAFieldChangedTwiceInABatchToItsFirstValue()
        {
            var part = new Part("twice");
            var editable = part.GetEditableInstance();
            var count = editable.GetSubState<IState>("Count");
            var order = new List<string>();
            var logger = SyncLogger.Global;
            // Both field ops and both custom undo actions fall into one batch; each Execute
            // applies its new value, so Count goes 1→2→3.
            logger.StartBatch();
            foreach (var step in new[] { 1, 2 })
            {
                logger.Execute(new SyncLogger.InstanceOp { Instance = part, SyncedState = editable, Fields = new List<SyncLogger.InstanceFieldOp>
                    { new SyncLogger.InstanceFieldOp { FieldName = "Count", OldValue = step, NewValue = step + 1, State = count } } });
                logger.ExecuteCustom(() => { }, () => order.Add("undo " + step));
            }
            logger.EndBatch();
            Assert.Equal(3, part.Count);

            // Undoing the batch restores the first old value (1) and runs the custom undo actions
            // in reverse order.
            logger.Undo();
            Assert.Equal(1, part.Count);
            Assert.Equal(new[] { "undo 2", "undo 1" }, order);
        }

        [Fact]
        public void SyncRepairsThroughTheSpecAndSavesPersistentInstances()
        {
            var part = new Part("repaired");
            var editable = part.GetEditableInstance();
            var synced = new List<string>();
            editable.Synced += (s, e) => synced.AddRange(e.ChangedFields);
            editable.GetSubState<ValueState<int>>("Count").Value = -4;
            // Sync asks the spec to repair -4 to 0, writes the repaired value back into the
            // sub-state, and reports Count as changed.
            editable.Sync();
            Assert.Equal(0, part.Count);
            Assert.Equal(0, editable.GetSubState<ValueState<int>>("Count").Value);
            Assert.Equal(new[] { "Count" }, synced);

            var doc = NewDoc("draft");
            var saved = new List<PersistentInstance>();
            doc.SaveAction = d => saved.Add(d);
            var docState = doc.GetEditableInstance();
            // A sync with no changed field does not call SaveAction; the later sync that changes
            // Title saves the document exactly once.
            docState.Sync();
            Assert.Empty(saved);
            docState.GetSubState<StringState>("Title").Value = "final";
            docState.Sync();
            Assert.Equal("final", doc["Title"]);
            Assert.Equal(new[] { doc }, saved);
        }

        [Fact]
        public void InstanceUpdatesAreNotifiedPerInstance()
        {
            var a = new Part("noticed");
            var b = new Part("other");
            var notices = new List<string>();
            // The OnUpdate subscription and the attached rule handler see only changes of a, not
            // of b, and neither fires after it is disposed, which leaves exactly "On" then
            // "updated".
            var subscription = a.OnUpdate(fields => notices.Add(string.Join(",", fields)));
            using (RuleUpdateEvents.AttachToInstanceUpdate(a, () => notices.Add("updated")))
            {
                foreach (var e in new[] { a, b }.GetEditableInstances().ToArray()) { e.GetSubState<ValueState<bool>>("On").Value = true; e.Sync(); }
            }
            subscription.Dispose();
            var editable = a.GetEditableInstance();
            editable.GetSubState<ValueState<bool>>("On").Value = false;
            editable.Sync();
            Assert.Equal(new[] { "On", "updated" }, notices);
        }

        [Fact]
        public void DefaultUIControlsNameTheControlOfAStateType()
        {
            Assert.Equal(DefaultUIControls.Property.Numeric, DefaultUIControls.GetIdForStateType(typeof(ValueState<int>)));
            Assert.Equal("", DefaultUIControls.GetIdForStateType(typeof(TagsState)));
            // Registration writes to a shared table, so TagsState keeps its TextBox control in any
            // test that runs after this one.
            DefaultUIControls.Register(typeof(TagsState), DefaultUIControls.Property.TextBox);
            Assert.Equal("TextBox", DefaultUIControls.GetIdForStateType(typeof(TagsState)));
        }
    }
}
