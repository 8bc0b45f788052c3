using System;
using Jallador.Rendering;
using Jallador.State;

namespace Jallador.SceneGraph.UI
{
    /// <summary>
    /// Makes the controller state of a <see cref="LocalControllerBinding"/> ("DefaultMouse": a
    /// <see cref="Mouse"/>, "DefaultKeyboard": a <see cref="Keyboard"/>), binds it to the control
    /// of the render task's view and puts it into the environment map; the state manager resets
    /// what it accumulates each cycle. Only a <see cref="ControllableRenderTask"/> has these bindings.
    /// </summary>
    [Rule(typeof(LocalControllerBinding))]
    public class LocalControllerBindingRule : IRule
    {
        private IBinderWithConnect m_binder;
        private string m_stateName;

        public LocalControllerBindingRule(LocalControllerBinding instance, AbstractTraversal traversal)
        {
            // This is a direct cast, so any other render task type throws here.
            var task = (ControllableRenderTask)traversal.EnvironmentMap.GetRenderTask();
            // Without a WinForms control no binder is made. The state is still registered and put
            // into the map, but nothing feeds it.
            var control = task.RenderView.RenderControl as System.Windows.Forms.Control;
            IState state;
            if (instance.Target == "DefaultMouse")
            {
                var mouse = new Mouse();
                if (control != null) m_binder = new WinFormsMouseBinder(mouse, control);
                state = mouse;
            }
            else if (instance.Target == "DefaultKeyboard")
            {
                var keyboard = new Keyboard();
                if (control != null) m_binder = new WinFormsKeyboardBinder(keyboard, control);
                state = keyboard;
            }
            else throw new ArgumentException("no local controller " + instance.Target);
            // The name given by the state manager is kept so that dispose removes exactly this
            // state.
            m_stateName = StateManager.Global.Add(state);
            // Overwrites any state already in the map under the same target name.
            traversal.EnvironmentMap[instance.Target] = state;
        }

        public void InitForPath(AbstractTraversal t) { }

        public ISg SetParameters(AbstractTraversal t)
        {
            return EmptyLeaf.Singleton;
        }

        public bool DisposeAndRemove(DisposeAndRemoveTraversal t)
        {
            if (m_binder != null) m_binder.Disconnect();
            StateManager.Global.Remove(m_stateName);
            return true;
        }
    }
}
