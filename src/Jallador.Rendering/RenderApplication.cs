/*
 * Hosts named render tasks on the kernel's command queue, all sharing one root traversal state
 * whose rule map and environment map each task inherits. The constructor copies the default
 * rendering rules, seeds the environment with the application, a task selection list and an
 * instance-cache list, and enqueues a periodic traversal of the control scene graph. Each Run
 * variant calls InitApplication and then InitTasks, and starts the kernel. Tasks added later are
 * signalled and initialised at once, according to the two init flags. Removing a task runs its
 * stored stopper, which disposes the task's periodic command.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Windows.Forms;

using Jallador.Base;
using Jallador.Control;
using Jallador.Algodat;
using Jallador.Runtime;
using Jallador.SceneGraph;
using Jallador.SceneGraph.UI;

namespace Jallador.Rendering
{
    #region RenderApplication

    public class RenderApplication
    {
        /// <summary>
        /// Contract for a task the application schedules: RootState is re-parented onto the
        /// application's environment, Perform runs on each period of its command, and
        /// SignalRenderTaskAdded and Init are each called at most once per registration, timed by
        /// the application's init flags.
        /// </summary>
        public interface ITask
        {
            TraversalState RootState { get; }
            void Perform();
            void SignalRenderTaskAdded(string name);
            void Init();
        }

        public static string Identifier = "RenderApplication";

        private TraversalState m_rootState;
        private NopTraversal m_nopTraversal;
        private RuleMap m_ruleMap;
        /// <summary>
        /// Both dictionaries are keyed by task name and guarded by m_lock; RegisterRenderTask and
        /// RemoveTask add and remove a name from both together, so every registered task has a
        /// stopper.
        /// </summary>
        private Dictionary<string, ITask> m_tasks = new Dictionary<string, ITask>();
        private Dictionary<string, Action> m_taskStoppers = new Dictionary<string, Action>();

        private volatile object m_lock = new Object();

        private ISg m_controlSceneGraph;
        private ISg m_initSceneGraph;

        private ISg m_defaultInitSg;
        private ISg m_defaultControlSg;

        /// <summary>
        /// These flags make the init methods run only once, and AddTask reads them to decide
        /// whether a late task must be signalled or initialised immediately.
        /// </summary>
        private bool m_initializedApp = false;
        private bool m_initializedTasks = false;

        public RenderApplication()
        {
            // AddTask hands this same map to every task's root state, so all tasks share the
            // application's rules.
            m_ruleMap = RuleMap.DefaultRenderingRules.Copy();

            m_rootState = new TraversalState { CQ = Kernel.CQ };
            m_rootState.SetNonEmptyRules(m_ruleMap);

            // Stored under Identifier so the application can be looked up through the environment
            // map.
            m_rootState.EnvironmentMap[Identifier] = this;
            // AddTask reads this list back through Property.AvailableRenderTasks, which holds the
            // same key string; the InstanceCaches property likewise reads the "InstanceCaches"
            // entry.
            m_rootState.EnvironmentMap["AvailableRenderTasks"] = new ListSelection<string>();
            m_rootState.EnvironmentMap["InstanceCaches"] = new List<InstanceCache>();

            m_nopTraversal = new NopTraversal(m_rootState);

            // The lambda reads the field on every run, so replacing ControlSceneGraph takes effect
            // at the next period without re-enqueueing.
            Kernel.CQ.EnqueuePeriodic(sender => m_controlSceneGraph.Nop(m_rootState));

            // Makes WorldTime report kernel time.
            WorldTime.TimeProvider = () => Kernel.T;
        }

        public ISg ControlSceneGraph
        {
            get { return m_controlSceneGraph; }
            set
            {
                m_controlSceneGraph = value;
                // Before InitApplication the setter only stores the graph, because InitApplication
                // traverses it later; afterwards the new graph is traversed immediately.
                if (m_initializedApp) m_controlSceneGraph.Nop(m_nopTraversal);
            }
        }

        public ISg InitSceneGraph
        {
            get { return m_initSceneGraph; }
            set
            {
                m_initSceneGraph = value;
                if (m_initializedApp) m_initSceneGraph.Nop(m_nopTraversal);
            }
        }

        public RuleMap RuleMap { get { return m_ruleMap; } }

        public EnvironmentMap EnvironmentMap { get { return m_rootState.EnvironmentMap; } }

        /// <summary>
        /// Returns whatever is stored under the "RendererBinding" key of the root environment.
        /// </summary>
        public IRenderer Renderer { get { return m_rootState.EnvironmentMap.Get<IRenderer>("RendererBinding"); } }

        public TraversalState RootState { get { return m_rootState; } }

        public void InitApplication()
        {
            if (m_initializedApp) return;
            // Missing graphs fall back to the cached defaults, so both fields are non-null from
            // here on.
            if (m_initSceneGraph == null) m_initSceneGraph = CreateDefaultInitSceneGraph();
            if (m_controlSceneGraph == null) m_controlSceneGraph = CreateDefaultControlSceneGraph();

            m_initSceneGraph.Nop(m_nopTraversal);
            m_controlSceneGraph.Nop(m_nopTraversal);

            // Tasks added before initialisation are signalled here; AddTask signals those added
            // afterwards.
            foreach (var t in m_tasks) t.Value.SignalRenderTaskAdded(t.Key);

            m_initializedApp = true;
        }

        public void InitTasks()
        {
            if (m_initializedTasks) return;

            foreach (var task in m_tasks.Values) task.Init();

            m_initializedTasks = true;
        }

        public void Run() { Run(null); }

        public void RunWithoutAppStartAndMessageLoop()
        {
            // Unlike Run, this variant starts the kernel without the message loop flag and before
            // any initialisation.
            Kernel.Start(false);
            InitApplication();
            InitTasks();
        }

        public void Run(Form form)
        {
            InitApplication();
            InitTasks();
            
            // The kernel starts only after tasks are initialised; Application.Run then blocks
            // until the message loop ends.
            Kernel.Start(true);

            Application.EnableVisualStyles();
            if (form != null)
            {
                Application.Run(form);
            }
            else
            {
                Application.Run();
            }
        }

        public void RunAndLogExceptions() { RunAndLogExceptions(null); }

        public void RunAndLogExceptions(Form form)
        {
            try
            {
                InitApplication();
                InitTasks();
                Kernel.Start(true);

                Application.EnableVisualStyles();
                if (form != null)
                {
                    Application.Run(form);
                }
                else
                {
                    Application.Run();
                }
            }
            catch (Exception e)
            {
                // The exception is logged and rethrown with its original stack, so callers still
                // see the failure.
                Report.Warn("Unhandled exception {0}", e.ToString());
                throw;
            }
            
        }

        public void RunWithoutAppStart()
        {
            InitApplication();
            InitTasks();
            Kernel.Start(true);
        }

        public ISg CreateDefaultControlSceneGraph()
        {
            // The result is cached, so repeated calls return the same instance, here
            // EmptyLeaf.Singleton.
            if (m_defaultControlSg != null) return m_defaultControlSg;

            m_defaultControlSg = EmptyLeaf.Singleton;
            return m_defaultControlSg;
        }

        public ISg CreateDefaultInitSceneGraph()
        {
            if (m_defaultInitSg != null) return m_defaultInitSg;

            m_defaultInitSg = EmptyLeaf.Singleton;
            return m_defaultInitSg;
        }

        public static ISg CreateRenderTaskUIBindings()
        {
            // Binds the task-name list to a combo box, and a multi-binding that follows the same
            // list's selection and targets "RenderTaskProperties", the prefix AddTask uses when it
            // publishes each RenderTask's properties.
            return new Group
            (
                new UIBinding
                {
                    StateType = typeof(Jallador.Control.ListSelection<string>),
                    TargetName = Property.AvailableRenderTasks,
                    BinderType = typeof(Jallador.Control.ListSelectionComboBoxBinder<string>),
                    FormsName = null,
                    ControlsName = null
                },
                new UIMultiBinding
                {
                    UIBinding = new UIBinding
                    {
                        StateType = typeof(RenderTaskProps),
                        TargetName = "RenderTaskProperties",
                        BinderType = typeof(RenderTaskPropertiesControlBinder),
                        FormsName = null,
                        ControlsName = null
                    },
                    ListSelection = Property.AvailableRenderTasks
                }
            );
        }
        #region RenderTasks

        public void AddTask(string name, ITask task)
        {
            AddTask(name, task, 0, null);
        }

        public void AddTask(string name, ITask task, double delay)
        {
            AddTask(name, task, delay, null);
        }

        public void AddTask(string name, ITask task, Func<bool> trigger)
        {
            AddTask(name, task, 0, trigger);
        }

        private void AddTask(string name, ITask task, double delay, Func<bool> trigger)
        {
            if (AddingRenderTask != null)
            {
                // Any handler can set Cancel; the task is then silently not added and
                // AddedRenderTask is not raised.
                var e = new System.ComponentModel.CancelEventArgs(false);
                AddingRenderTask(this, e);
                if (e.Cancel)
                    return;
            }
            PeriodicCmd cmd = null;
            // Delay and trigger cannot be combined: delay 0.5 with no trigger builds a command
            // with that delay (second branch), while delay 0.5 with a trigger throws
            // ArgumentException before anything is registered.
            if (delay == 0 && trigger == null)
            {
                cmd = new PeriodicCmd(
                sender =>
                {
                    task.Perform();
                });
            }
            else if (delay != 0.0 && trigger == null)
            {
                cmd = new PeriodicCmd(
                sender =>
                {
                    task.Perform();
                }, delay);
            }
            else if (delay == 0.0 && trigger != null)
            {
                cmd = new PeriodicCmd(
                   sender =>
                   {
                       if(trigger())
                          task.Perform();
                   });
            }
            else throw new ArgumentException();

            // A null parent is accepted because SetParentEnvironmentMap below fills it in; any
            // parent other than the application's environment is rejected before registration.
            if ((task.RootState.EnvironmentMap.Parent != null) && (task.RootState.EnvironmentMap.Parent != m_rootState.EnvironmentMap))
            {
                throw new InvalidOperationException(
                    "Supplied RenderTasks EnvironmentMap.Parent should be RenderApplications EnvironmentMap." + Environment.NewLine +
                    "In most cases RenderTask should be created without explicit parent EnvironmentMap." + Environment.NewLine +
                    "Otherwise use RenderApplication's EnvironmentMap for InstanceCache sharing.");
            }

            // Registration throws on a duplicate name before the command is enqueued, so a
            // rejected task never runs; the stopper captures cmd so RemoveTask can dispose it.
            RegisterRenderTask(name, task, () => { cmd.Dispose(); });
            Kernel.CQ.Enqueue(cmd);

            // Rules and parent environment are set after the command is enqueued.
            task.RootState.SetNonEmptyRules(m_ruleMap);

            task.RootState.SetParentEnvironmentMap(m_rootState.EnvironmentMap);

            var rt = task as RenderTask;

            if (rt != null)
            {
                rt.RenderTaskProperties.TaskName = name;
                // Published under "RenderTaskProperties." plus the name, for example
                // "RenderTaskProperties.Main" for a task named "Main".
                m_rootState.EnvironmentMap["RenderTaskProperties." + name] = rt.RenderTaskProperties;
            }

            var selection = m_rootState.EnvironmentMap.Get<ListSelection<string>>(Property.AvailableRenderTasks);
            selection.AddItem(name);
            // The first task added becomes the selected item; later additions leave the selection
            // alone.
            if (selection.Items.Count == 1) selection.SelectedItem = name;

            // The task's instance cache joins the shared list, and RemoveTask takes it out again.
            InstanceCaches.Add(task.RootState.InstanceCache);

            // Mirrors what InitApplication and InitTasks would have done had the task been present
            // earlier.
            if (m_initializedApp) task.SignalRenderTaskAdded(name);
            if (m_initializedTasks) task.Init();

            if (AddedRenderTask != null)
                AddedRenderTask(this, EventArgs.Empty);
        }

        public event EventHandler<System.ComponentModel.CancelEventArgs> AddingRenderTask;
        public event EventHandler AddedRenderTask;

        public void RemoveTask(string name)
        {
            if (RemovingRenderTask != null)
            {
                var e = new System.ComponentModel.CancelEventArgs(false);
                RemovingRenderTask(this, e);
                if (e.Cancel)
                    return;
            }
            // An unknown name is ignored under the lock, but RemovedRenderTask is still raised.
            lock (m_lock)
            {
                if (m_tasks.ContainsKey(name))
                {
                    // The cache is removed and the stopper disposes the command before both
                    // dictionary entries are dropped.
                    InstanceCaches.Remove(m_tasks[name].RootState.InstanceCache);
                    m_taskStoppers[name]();
                    m_tasks.Remove(name);
                    m_taskStoppers.Remove(name);
                }
            }
            if (RemovedRenderTask != null)
                RemovedRenderTask(this, EventArgs.Empty);
        }

        public event EventHandler<System.ComponentModel.CancelEventArgs> RemovingRenderTask;
        public event EventHandler RemovedRenderTask;

        private void RegisterRenderTask(string name, ITask renderTask, Action stopper)
        {
            lock (m_lock)
            {
                // Names must be unique; a duplicate throws without touching either dictionary.
                if (m_tasks.ContainsKey(name))
                {
                    throw new ArgumentException("Render task of given name already exists.");
                }
                else
                {
                    m_tasks[name] = renderTask;
                    m_taskStoppers[name] = stopper;
                }
            }
        }

        public ControllableRenderTask GetControllableRenderTask(string name)
        {
            return GetTask(name) as ControllableRenderTask;
        }

        public RenderTask GetRenderTask(string name)
        {
            return GetTask(name) as RenderTask;
        }

        public ITask GetTask(string name)
        {
            ITask task;

            // TryGetValue leaves task null for an unknown name, so the typed getters also return
            // null, as they do for a task of another type.
            lock (m_lock)
            {
                task = null;
                m_tasks.TryGetValue(name, out task);
            }

            return task;
        }

        public ITask this[string renderTaskName]
        {
            get { return GetTask(renderTaskName); }
            // Assigning adds the task with no delay or trigger, so assigning to a name already in
            // use throws from RegisterRenderTask.
            set { AddTask(renderTaskName, value); }
        }

        #endregion

        #region State

        private static NopTraversal s_nopTraversal;

        public static NopTraversal NopTraversal
        {
            get
            {
                // Built on first use with its own copy of the default rules and its own state,
                // independent of any application instance.
                if (s_nopTraversal == null)
                {
                    var rules = RuleMap.DefaultRenderingRules.Copy();

                    var state = new TraversalState { CQ = Kernel.CQ };
                    state.SetNonEmptyRules(rules);

                    s_nopTraversal = new NopTraversal(state);
                }

                return s_nopTraversal;
            }
        }

        public static class Property
        {
            public const string AvailableRenderTasks = "AvailableRenderTasks";
            public const string InstanceCaches = "InstanceCaches";
        }

        /// <summary>
        /// Reads the list stored in the root environment on each access, so adding to or removing
        /// from it changes the shared list.
        /// </summary>
        public List<InstanceCache> InstanceCaches { get { return m_rootState.EnvironmentMap.Get<List<InstanceCache>>("InstanceCaches"); } }
        #endregion

        #region Loading and saving

        public void SaveToFile(string fileName)
        {
            // Only the two scene graphs are saved; registered tasks and rules are not part of the
            // file.
            var map = new Map("RenderApplication");
            map["InitSceneGraph"] = m_initSceneGraph;
            map["ControlSceneGraph"] = m_controlSceneGraph;

            Storage.Save(map, fileName);
        }

        public void LoadFromFile(string fileName)
        {
            var map = Load.As<Map>(fileName);

            // Assigns through the property setters, so if the application is already initialised
            // the loaded graphs are traversed at once.
            InitSceneGraph = map.Get<ISg>("InitSceneGraph");
            ControlSceneGraph = map.Get<ISg>("ControlSceneGraph");
        }

        #endregion
    }

    #endregion
}
