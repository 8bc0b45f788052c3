/*
 * Holds a predicate on controller state, the action to run and a help text. All three are public
 * fields that can be replaced after construction.
 */
namespace Jallador.Rendering
{
    using System;
    using Jallador.Math;

    public class Trigger
    {
        public Func<ControllerState, bool> TriggerFunc;
        public Action<ControllerState> ActionProc;
        public string HelpMessage;

        public Trigger(string helpMessage, Func<ControllerState, bool> triggerFunc, Action<ControllerState> actionProc)
        {
            this.HelpMessage = helpMessage;
            this.TriggerFunc = triggerFunc;
            this.ActionProc = actionProc;
        }
    }

}
