/*
 * Holds the process-wide command queue, binder manager and global states, and ties them to the
 * kernel's command-queue cycle. Before each cycle, binder values flow into states and queued
 * commands run; after it, globals are cleaned up and reset and values flow back out to binders.
 */
using System;
using System.Collections.Generic;
using Jallador.Runtime;

namespace Jallador.State
{
    public class StateManager : IStateSet
    {
        public static readonly CommandQueue CQ = new CommandQueue();
        public static readonly BinderManager Binders = new BinderManager();
        public static readonly GlobalStates Global = new GlobalStates();
        public readonly LocalStates Local = new LocalStates();

        public StateManager()
        {
        }


        /// <summary>
        /// A static constructor runs once, on first use of the type, so the kernel hooks are
        /// attached only after StateManager is touched.
        /// </summary>
        static StateManager()
        {   
            Kernel.PreCQ += OnPreCQ;  
            Kernel.PostCQ += OnPostCQ;
        }

        private static void OnPreCQ(object sender, EventArgs e)
        {
            Binders.TransferStateInForAllBinders();
            FireQueuedEventsGlobalAndLocal();
        }

        private static void OnPostCQ(object sender, EventArgs e)
        {
            // Cleanup runs before the resets, and binders are written only after accumulated state
            // and history are cleared.
            Global.Cleanup();

            Global.ResetAccumulatedState();
            Global.ResetHistory();

            Binders.TransferStateOutForAllBinders();
        }


        private static void FireQueuedEventsGlobalAndLocal()
        {
            CQ.ProcessCommands();
        }

        // interface for LocalStates and GlobalStates, these two implements also implement ResetAccumulatedState() ResetHistory()

        public void ResetLocalStates()
        {
            Local.ResetAccumulatedState();
            Local.ResetHistory();
        }
        public void ResetGlobalStates()
        {
            Global.ResetAccumulatedState();
            Global.ResetHistory();
        }


        /// <summary>
        /// Lazy iterator that yields globals first, then locals, reading both collections at
        /// enumeration time.
        /// </summary>
        public IEnumerable<IState> Items
        { 
            get
            {
                foreach (var x in Global.Items)
                {
                    yield return x;
                }
                foreach (var x in Local.Items)
                {
                    yield return x;
                }

            }

        }
    }
 
}
