/*
 * Runs a click action taken from the spec on each bound EditableInstance when the button is
 * clicked, then raises Changed once. Init stores the button before calling ReplaceStates, because
 * ReplaceStates connects the Click handler to it. The m_connected flag keeps repeated
 * ReplaceStates calls from subscribing twice.
 */
using Jallador.SceneGraph;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Jallador.State
{
    //This binder can be used if you would like to add functionality to a simple button (as on click event)
    public class WinFormsButtonBinder : IBinderWithConnect
    {
        private Button m_button;
        private bool m_connected = false;
        private FieldSpec m_spec;
        
        // events
        public event System.EventHandler Changed;
        
        public WinFormsButtonBinder()
        {
        }

        public WinFormsButtonBinder(IEnumerable<IState> states, ISpec spec, object target)
        {
            Init(states, spec, target);
        }

        private void OnButtonClicked(object sender, EventArgs args)
        {
            // ClickAction needs to be read from Spec
            if (m_spec.ContainsKey("ClickAction"))
            {
                var clickAction = m_spec.ClickAction;
                // A spec that has the key but a null action does nothing and raises no Changed
                // event.
                if (clickAction == null) return;
                // Every state must be an EditableInstance, or this cast throws. The action
                // receives each instance's Instance, in state order.
                foreach (var b in m_states) clickAction(((EditableInstance)b).Instance);
                if (Changed != null) Changed(this, EventArgs.Empty);
            }
        }

        public void Init(IEnumerable<IState> states, ISpec spec, object target)
        {
            m_button = (Button)target;
            ReplaceStates(states, spec);
        }

        List<IState> m_states;
        public IEnumerable<IState> States
        {
            get { return m_states; }
        }

        public void ReplaceStates(IEnumerable<IState> states, ISpec spec)
        {
            m_states = states.ToList();
            m_spec = spec as FieldSpec;
            Connect();
        }

        public void Connect()
        {
            if (m_connected)
                return;

            m_connected = true;

            m_button.Click += OnButtonClicked;
        }

        public void Disconnect()
        {
            if (!m_connected)
                return;

            m_connected = false;

            m_button.Click -= OnButtonClicked;
        }

        public bool IsConnected
        {
            get { return m_connected; }
        }
    }
}
