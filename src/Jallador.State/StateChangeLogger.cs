/*
 * Records changes to instance fields and to custom actions as batches on bounded undo and redo
 * stacks, through one process-wide logger reached via Global. Callers submit operations through
 * Execute, and can group them between StartBatch and EndBatch. The outermost EndBatch applies the
 * batch; while undo is enabled it then pushes the batch onto the undo stack and clears redo. Undo
 * and Redo pop a batch, reapply the old or new values through InternalExecute with recording
 * switched off, and move the batch to the other stack. InternalExecute validates each touched
 * instance, signals sync and saves persistent instances. It finally publishes one update event per
 * instance to observers.
 */
namespace Jallador.State
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Jallador.Runtime;
    using Jallador.SceneGraph;
    using Jallador.Store;
    using Jallador.Algodat;

    /// <summary>
    /// Observers receive the InstanceUpdated events that InternalExecute pushes after each applied
    /// batch.
    /// </summary>
    public class SyncLogger : ObservableDeprecated<IEvent>
    {
        #region Store

        /// <summary>
        /// InternalExecute casts every op that is not an InstanceOp to CustomOp, so these two
        /// structs are the only implementations it can run.
        /// </summary>
        public interface IOp {}

        public struct InstanceFieldOp
        {
            public string FieldName;
            /// <summary>
            /// Undo applies OldValue, while Execute and Redo apply NewValue.
            /// </summary>
            public object OldValue;
            public object NewValue;
            /// <summary>
            /// Undo and Redo also write into this object. For a plain value it must be an
            /// IStateValue; for an IState value they call SetFrom on it without firing Changed.
            /// </summary>
            public IState State; // for undo handling
        }

        public struct InstanceOp : IOp
        {
            public Instance Instance;
            /// <summary>
            /// Receives ReadBack of any fields that validation repaired, and SignalSync of every
            /// field changed by the op.
            /// </summary>
            public IStateWithSync SyncedState;
            /// <summary>
            /// Execute drops an op whose list is empty. RemoveFromBatch edits this list in place,
            /// and the edit reaches the batch because the list is shared even when the struct is
            /// copied.
            /// </summary>
            public List<InstanceFieldOp> Fields;
        }

        public struct CustomOp : IOp
        {
            /// <summary>
            /// Any null action is skipped. If Redo is null, redo runs Do again.
            /// </summary>
            public Action Do;
            public Action Redo;
            public Action Undo;
        }

        #endregion

        /// <summary>
        /// Undo replays a batch's ops last to first; Execute and Redo replay them first to last.
        /// </summary>
        enum ExecuteType { Undo = 0, Redo = 1, Execute = 2 }

        static SyncLogger s_singleton;
        static SyncLogger()
        {
            // Both the undo stack and the redo stack hold at most 10 batches until
            // MaxUndoRedoCount is changed.
            s_singleton = new SyncLogger(10);
        }

        /// <summary>
        /// While false, batches are still applied but are not pushed onto the undo stack.
        /// </summary>
        bool m_undoEnabled = true;

        public static SyncLogger Global
            { get { return s_singleton; } }

        #region UI

        public event EventHandler UndoChanged;
        public event EventHandler RedoChanged;

        #endregion

        #region Store

        public struct Batch
        {
            public List<IOp> Ops;
        }

        int m_maxUndoRedoCount;
        LimitedStack<Batch> m_undo;
        LimitedStack<Batch> m_redo;

        /// <summary>
        /// Holds the batch being collected. It is not reset after it runs, so it keeps referring to
        /// the last batch's Ops list, which is the same list now stored on the undo stack. Its Ops
        /// is null until the first StartBatch.
        /// </summary>
        Batch m_currentBatch;

        /// <summary>
        /// Nesting depth of StartBatch calls. Only the outermost pair creates a batch and runs it.
        /// </summary>
        int m_batchStatusCount;

        #endregion

        #region Singleton constructor

        private SyncLogger(int maxUndoRedoCount)
        {
            m_maxUndoRedoCount = maxUndoRedoCount;
            m_undo = new LimitedStack<Batch>(maxUndoRedoCount);
            m_redo = new LimitedStack<Batch>(maxUndoRedoCount);
        }

        #endregion

        #region Undo-Redo Interactive Management

        /// <summary>
        /// Returns the previous setting so the caller can restore it, as Undo and Redo do.
        /// </summary>
        public bool EnableUndo()
        {
            var ret = m_undoEnabled;
            m_undoEnabled = true;
            return ret;
        }

        public bool DisableUndo()
        {
            var ret = m_undoEnabled;
            m_undoEnabled = false;
            return ret;
        }

        public bool IsUndoEnabled
            { get { return m_undoEnabled; } }

        /// <summary>
        /// Ops issued by the action are applied at once as unrecorded single-op batches. The
        /// previous setting is restored after the action returns.
        /// </summary>
        public void ExecuteWithoutUndo(Action action)
        {
            bool undoStatus = m_undoEnabled;
            m_undoEnabled = false;
            action();
            m_undoEnabled = undoStatus;
        }

        public int MaxUndoRedoCount
        {
            get { return m_maxUndoRedoCount; }
            // Resizes both stacks, not only the stored value.
            set { m_maxUndoRedoCount = value; m_undo.MaxItems = value; m_redo.MaxItems = value; }
        }

        #endregion

        #region Statistics

        public int UndoCount
            { get { return m_undo.Count; } }
        
        public int RedoCount
            { get { return m_redo.Count; } }

        #endregion

        #region Store

        /// <summary>
        /// Example: StartBatch, StartBatch, Execute(a), Execute(b), EndBatch, EndBatch. The depth
        /// goes 1, 2, 1, 0, and a and b run together at the last EndBatch as one undo step.
        /// </summary>
        public void StartBatch()
        {
            if (m_batchStatusCount == 0)
                m_currentBatch = new Batch() { Ops = new List<IOp>() };
            m_batchStatusCount++;
        }

        public void EndBatch()
        {
            // The batch runs before the depth is decremented. The depth therefore stays at 1
            // during ExecuteBatch, so any Execute made by an op while it runs only appends to the
            // running batch, and InternalExecute picks that op up.
            if (m_batchStatusCount == 1)
                ExecuteBatch();
            m_batchStatusCount--;

            // An EndBatch without a matching StartBatch throws.
            if (m_batchStatusCount < 0)
                throw new InvalidOperationException();
        }

        public void Execute(IOp op)
        {
            if (op is InstanceOp && ((InstanceOp)op).Fields.Count == 0)
                return;

            if (m_undoEnabled)
            {
                // Outside a batch this runs the op immediately as a one-op batch. Inside an open
                // batch it only queues the op.
                StartBatch();
                m_currentBatch.Ops.Add(op);
                EndBatch();
            }
            else
            {
                // The op runs alone in a temporary batch that is not recorded. The batch being
                // collected is restored afterwards and does not contain the op.
                var savedBatch = m_currentBatch;
                m_currentBatch = new Batch() { Ops = new List<IOp>() { op } };
                ExecuteBatch();
                m_currentBatch = savedBatch;
            }
        }

        /// <summary>
        /// Redo is left null, so a redo reruns doAction.
        /// </summary>
        public void ExecuteCustom(Action doAction, Action undoAction)
        {
            Execute(new CustomOp()
            {
                Do = doAction,
                Undo = undoAction
            });
        }

        public void ExecuteCustom(Action doAction, Action undoAction, Action redoAction)
        {
            Execute(new CustomOp()
            {
                Do = doAction,
                Undo = undoAction,
                Redo = redoAction
            });
        }

        void ExecuteBatch()
        {
            if (m_currentBatch.Ops.Count == 0)
                return;

            InternalExecute(m_currentBatch, (op, fieldOp) =>
            {
                // Plain values are assigned directly. An IState value is copied into the field's
                // existing state, or deep-cloned into the field, so the instance never holds the
                // logged object that Redo reuses later.
                var s = fieldOp.NewValue as IState;
                if (s == null)
                {
                    op.Instance[fieldOp.FieldName] = fieldOp.NewValue;
                }
                else
                {
                    var t = op.Instance.Get<IState>(fieldOp.FieldName);
                    if (t != null)
                    {
                        t.SetFrom(s);
                    }
                    else
                    {
                        op.Instance[fieldOp.FieldName] = s.DeepClone();
                    }
                }

            }, ExecuteType.Execute);

            // A newly recorded change makes the redo history obsolete, so redo is cleared.
            // RedoChanged is raised only when something was actually removed.
            if (m_undoEnabled)
            {
                m_undo.Push(m_currentBatch);

                var handler = UndoChanged;
                if (handler != null) handler(this, EventArgs.Empty);

                // clear out the redo stack only if there is anything in it
                if (m_redo.Count > 0)
                {
                    m_redo.Clear();
                    var handler2 = RedoChanged;
                    if (handler2 != null) handler2(this, EventArgs.Empty);
                }
            }
        }

        #endregion

        /// <summary>
        /// Strips one field of one instance from the batch, and drops any instance op left with no
        /// fields.
        /// </summary>
        public void RemoveFromBatch(Symbol instanceNameAsSymbol, string field)
        {
            if (m_currentBatch.Ops == null)
                return;

            // Empty ops are collected and removed after the loop, because removing from Ops while
            // enumerating it would throw.
            var empty = new List<IOp>();
            foreach (var iop in m_currentBatch.Ops.Where(x => x is InstanceOp))
            {
                var op = (InstanceOp)iop;
                if (op.Instance.InstanceNameAsSymbol == instanceNameAsSymbol)
                {
                    op.Fields.RemoveAll(f => f.FieldName == field);
                    if (op.Fields.Count == 0)
                        empty.Add(iop);
                }
            }

            foreach (var op in empty)
                m_currentBatch.Ops.Remove(op);
        }

        public void Undo()
        {
            if (m_undo.Count == 0)
            {
                Report.Warn("undo stack is empty");
                return;
            }

            var batch = m_undo.Pop();

            // Recording stays off while the batch replays, so ops started by custom undo actions
            // are applied without becoming new undo entries.
            var undoEnabled = DisableUndo();
            InternalExecute(batch, (op, fieldOp) =>
            {
                // A plain old value is written both into the logged state object and into the
                // instance field. An IState value is copied into the instance's state and into the
                // logged state, the latter without firing Changed.
                var s = fieldOp.OldValue as IState;
                if (s == null)
                {
                    ((IStateValue)fieldOp.State).SetValueCopy(fieldOp.OldValue);
                    op.Instance[fieldOp.FieldName] = fieldOp.OldValue;
                }
                else
                {
                    var t = (IState)op.Instance[fieldOp.FieldName];
                    t.SetFrom(s);
                    fieldOp.State.SetFrom(s, false);
                }
            }, ExecuteType.Undo);
            m_undoEnabled = undoEnabled;

            // Both stack counts change, so both events are raised.
            m_redo.Push(batch);

            var handlerU = UndoChanged;
            if (handlerU != null) handlerU(this, EventArgs.Empty);

            var handlerR = RedoChanged;
            if (handlerR != null) handlerR(this, EventArgs.Empty);
        }

        public void Redo()
        {
            if (m_redo.Count == 0)
            {
                Report.Warn("redo stack is empty");
                return;
            }

            var batch = m_redo.Pop();

            var undoEnabled = DisableUndo();
            InternalExecute(batch, (op, fieldOp) =>
            {
                // Mirrors Undo, but applies NewValue and moves the batch back to the undo stack.
                var s = fieldOp.NewValue as IState;
                if (s == null)
                {
                    ((IStateValue)fieldOp.State).SetValueCopy(fieldOp.NewValue);
                    op.Instance[fieldOp.FieldName] = fieldOp.NewValue;
                }
                else
                {
                    var t = (IState)op.Instance[fieldOp.FieldName];
                    t.SetFrom(s);
                    fieldOp.State.SetFrom(s, false);
                }
            }, ExecuteType.Redo);
            m_undoEnabled = undoEnabled;

            m_undo.Push(batch);

            var handlerU = UndoChanged;
            if (handlerU != null) handlerU(this, EventArgs.Empty);

            var handlerR = RedoChanged;
            if (handlerR != null) handlerR(this, EventArgs.Empty);
        }

        /// <summary>
        /// Applies each op of the batch with the given field action. Afterwards it raises one
        /// InstanceUpdated event per instance, carrying the union of fields changed across all of
        /// that instance's ops.
        /// </summary>
        void InternalExecute(Batch batch, Action<InstanceOp, InstanceFieldOp> operation, ExecuteType execType)
        {
            // Both maps are keyed by instance symbol. Example: ops on X(a), Y(b) and X(c) yield X
            // → {a, c} and Y → {b}, so two events are raised.
            var allChangedFields = new SymbolDict<HashSet<string>>(false);
            var instances = new SymbolDict<Instance>(false);

            // perform in batch
            var ops = new Stack<IOp>(execType == ExecuteType.Undo ? batch.Ops : batch.Ops.ToIEnumerableOfT().Reverse());
            // Remembers the batch length, so ops appended while an op runs can be detected below.
            var opsCount = batch.Ops.Count;

            while (ops.Count != 0)
            {
                var item = ops.Pop();

                if (item is InstanceOp)
                {
                    var changedFields = new HashSet<string>();

                    var op = (InstanceOp)item;
                    var instanceKey = op.Instance.InstanceNameAsSymbol;
                    instances[instanceKey] = op.Instance;
                    foreach (var fieldOp in op.Fields)
                    {
                        operation(op, fieldOp);
                        changedFields.Add(fieldOp.FieldName);
                    }

                    // ValidateAndRepair may return null. Any repaired fields are read back into
                    // the synced state and reported as changed.
                    var repairedFields = op.Instance.ValidateAndRepair(changedFields) ?? Enumerable.Empty<string>();

                    var repairedFieldsList = repairedFields.ToList();
                    if (repairedFieldsList != null && repairedFieldsList.Count > 0)
                    {
                        op.SyncedState.ReadBack(op.Instance, repairedFieldsList);
                        repairedFieldsList.Run(x => { changedFields.Add(x); });
                    }

                    // syncing changed fields
                    op.SyncedState.SignalSync(changedFields);

                    // persisting instance
                    if (op.Instance is PersistentInstance && ((PersistentInstance)op.Instance).SaveAction != null)
                        ((PersistentInstance)op.Instance).SaveAction((PersistentInstance)op.Instance);

                    // The instance's entry is created on its first op; later ops on the same
                    // instance add to it.
                    if (!allChangedFields.Contains(instanceKey))
                        allChangedFields[instanceKey] = new HashSet<string>();

                    changedFields.Run(x => allChangedFields[instanceKey].Add(x));
                }
                else
                {
                    // Only CustomOp is expected here; any other IOp type makes this cast throw.
                    var op = (CustomOp)item;
                    switch (execType)
                    {
                        case ExecuteType.Execute:
                            if (op.Do != null) op.Do();
                            break;
                        case ExecuteType.Undo:
                            if (op.Undo != null) op.Undo();
                            break;
                        case ExecuteType.Redo:
                            // Falls back to Do when no separate Redo action was given.
                            if (op.Redo != null) op.Redo();
                            else if (op.Do != null) op.Do();
                            break;
                    }
                }

                // Ops appended while an op ran are pushed so that they run next, in the order they
                // were appended. Example: [A, B, C] where A appends D and E pushes E then D, so
                // the run continues D, E, B, C.
                if (opsCount < batch.Ops.Count)
                {
                    var addCount = batch.Ops.Count - opsCount;
                    var addOps = batch.Ops.GetRange(batch.Ops.Count - addCount, addCount).ToIEnumerableOfT().Reverse();
                    addOps.Run(x => ops.Push(x));
                    opsCount = batch.Ops.Count;
                }
            }

            // notify ui about changed instance updates
            foreach (var cf in allChangedFields)
                base.PushNext(RuleUpdateEvents.InstanceUpdated.Create(new RuleUpdateEvents.Args
                {
                    Instance = instances[cf.Key],
                    UpdatedFields = cf.Value
                }));
        }
    }

    public static class SyncLoggerExtensions
    {
        /// <summary>
        /// Lets an op run itself via op.Execute() on the global logger.
        /// </summary>
        public static void Execute(this SyncLogger.IOp op)
        {
            SyncLogger.Global.Execute(op);
        }
    }
}
