using Jallador.Rendering;
using Jallador.State;

namespace Jallador.SceneGraph.UI
{
    /// <summary>
    /// Toggles the environment bool of a <see cref="KeyTriggeredBoolEnv"/> when its key is down on
    /// the "DefaultKeyboard" (and takes the key, so that one press toggles once). Its help text is
    /// handed on to the task's camera controller as a trigger that never fires, so H lists it.
    /// </summary>
    [Rule(typeof(KeyTriggeredBoolEnv))]
    public class KeyTriggeredBoolEnvRule : IRule
    {
        private KeyTriggeredBoolEnv m_instance;
        private CameraController m_cameraController;
        private Trigger m_trigger;

        public KeyTriggeredBoolEnvRule(KeyTriggeredBoolEnv instance, AbstractTraversal traversal)
        {
            m_instance = instance;
            var task = traversal.EnvironmentMap.GetRenderTask() as ControllableRenderTask;
            // Without a controllable task that has a camera controller, no help trigger is added,
            // and DisposeAndRemove has nothing to remove.
            if (task != null && task.CameraController != null)
            {
                m_cameraController = task.CameraController;
                // The condition is always false, so the trigger only carries the help text.
                m_trigger = new Trigger(instance.HelpText, state => false, null);
                m_cameraController.AddTrigger(m_trigger);
            }
        }

        public void InitForPath(AbstractTraversal t) { }

        public ISg SetParameters(AbstractTraversal t)
        {
            Keyboard keyboard;
            if (t.EnvironmentMap.TryGetValueOfType("DefaultKeyboard", out keyboard) && keyboard.IsKeyPressed(m_instance.TriggerKey))
            {
                // Clearing the key means a held key toggles once, not on every traversal while it
                // is down.
                keyboard.ClearKey(m_instance.TriggerKey);
                // Writes the inverse of the current bool back under the same environment name.
                t.EnvironmentMap[m_instance.TriggerName] = !t.EnvironmentMap.Get<bool>(m_instance.TriggerName);
            }
            return EmptyLeaf.Singleton;
        }

        public bool DisposeAndRemove(DisposeAndRemoveTraversal t)
        {
            if (m_cameraController != null) m_cameraController.RemoveTrigger(m_trigger);
            return true;
        }
    }
}
