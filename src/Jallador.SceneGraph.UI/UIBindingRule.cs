using System;
using System.Windows.Forms;
using Jallador.Control;

namespace Jallador.SceneGraph.UI
{
    /// <summary>
    /// Initialises the binder of a <see cref="UIBinding"/> once, on a new control in its own window,
    /// and transfers the state out to the control in every traversal.
    /// </summary>
    [Rule(typeof(UIBinding))]
    public class UIBindingRule : IRule
    {
        private IUserInterfaceStateBinder m_binder;
        private Form m_window;

        public UIBindingRule(UIBinding instance, AbstractTraversal traversal)
        {
            var state = traversal.EnvironmentMap.Get<IState>(instance.TargetName);
            m_binder = (IUserInterfaceStateBinder)Activator.CreateInstance(instance.BinderType);
            m_binder.Init(state, CreateControl(instance, out m_window));
        }

        /// <summary>
        /// A new control of the type registered for the binding's state type, shown in its own window.
        /// </summary>
        internal static object CreateControl(UIBinding binding, out Form window)
        {
            var control = (System.Windows.Forms.Control)WinFormsBinderManager.Singleton.CreateMatchingControl(binding.StateType);
            window = new Form { Text = binding.TargetName, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };
            window.Controls.Add(control);
            window.Show();
            return control;
        }

        public void InitForPath(AbstractTraversal t) { }

        public ISg SetParameters(AbstractTraversal t)
        {
            m_binder.TransferStateOut();
            return EmptyLeaf.Singleton;
        }

        public bool DisposeAndRemove(DisposeAndRemoveTraversal t)
        {
            m_window.Dispose();
            return true;
        }
    }
}
