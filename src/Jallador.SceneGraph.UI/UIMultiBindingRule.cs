/*
 * Drives a UIMultiBinding across traversals. The constructor creates the binder by reflection and
 * initialises it with one state per selection item and a control on a new form. Each SetParameters
 * call re-sends the states when the selection's generation has moved, then transfers the selected
 * state out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Jallador.Algodat;
using Jallador.Control;

namespace Jallador.SceneGraph.UI
{
    /// <summary>
    /// Initialises the multi-state binder of a <see cref="UIMultiBinding"/> once, hands it the
    /// states of items added later, and transfers the selected state out in every traversal.
    /// </summary>
    [Rule(typeof(UIMultiBinding))]
    public class UIMultiBindingRule : IRule
    {
        private IUserInterfaceMultiStateBinder m_binder;
        private ListSelection<string> m_selection;
        private string m_prefix;
        /// <summary>
        /// The selection generation last seen; a mismatch in SetParameters means the items have
        /// changed since then.
        /// </summary>
        private int m_generation;
        private Form m_window;

        public UIMultiBindingRule(UIMultiBinding instance, AbstractTraversal traversal)
        {
            var binding = instance.UIBinding;
            m_selection = traversal.EnvironmentMap.Get<ListSelection<string>>(instance.ListSelection);
            m_prefix = binding.TargetName + ".";
            m_binder = (IUserInterfaceMultiStateBinder)Activator.CreateInstance(binding.BinderType);
            // It is read before Init, so the first traversal does not hand the binder the initial
            // states a second time.
            m_generation = m_selection.Generation;
            m_binder.Init(States(traversal.EnvironmentMap), m_selection, UIBindingRule.CreateControl(binding, out m_window));
        }

        private Dictionary<string, IState> States(EnvironmentMap map)
        {
            // Builds entries for every current item, not only for new ones; if an item appears
            // twice, ToDictionary throws.
            return m_selection.Items.ToDictionary(item => item, item => map.Get<IState>(m_prefix + item));
        }

        public void InitForPath(AbstractTraversal t) { }

        public ISg SetParameters(AbstractTraversal t)
        {
            if (m_generation != m_selection.Generation)
            {
                m_generation = m_selection.Generation;
                m_binder.AddStates(States(t.EnvironmentMap));
            }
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
