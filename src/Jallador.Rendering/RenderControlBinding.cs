/*
 * Binds a control that an already registered form exposes as a property to the renderer, and can
 * also schedule a render task for it. All the work happens in the rule's constructor. It finds the
 * renderer and the form in the traversal's environment map, reads the control by reflection,
 * initialises it through the renderer and stores it back in the map. The traversal hooks do
 * nothing further.
 */
using System;
using System.Collections.Generic;
using Jallador.SceneGraph;
using Jallador.Algodat;
using Jallador.Control;
using Jallador.Runtime;

namespace Jallador.Rendering
{
    [Rule(typeof(RenderUI.RenderControlBinding))]
    public class RenderControlBindingRule : IRule, IDisposeAndRemove
    {
        public RenderControlBindingRule(
            RenderUI.RenderControlBinding instance,
            AbstractTraversal traversal
            )
        {
            // The key joins the form and control names; FormName "Main" with ControlName "View"
            // gives "MainView". An existing entry means this pair was already bound, so the whole
            // constructor is skipped.
            if (!traversal.EnvironmentMap.ContainsKey(instance.FormName + instance.ControlName))
            {
                IRenderer renderManager;
                if (traversal.EnvironmentMap.TryGetValueOfType<IRenderer>(RendererBinding.Identifier, out renderManager))
                {
                    object form;
                    if (!traversal.EnvironmentMap.TryGetValue(instance.FormName, out form))
                        throw new ArgumentException(instance.FormName + " does not exist");
                    // A missing property and a value that is not an IRenderView both end in the
                    // ArgumentException below.
                    var property = form.GetType().GetProperty(instance.ControlName);
                    IRenderView control = property == null ? null : property.GetValue(form, null) as IRenderView;
                    if (control == null)
                        throw new ArgumentException("Can not get " + instance.ControlName);

                    renderManager.InitRenderControl(control);
                    // The control is stored only after InitRenderControl returns, so a failing
                    // initialisation leaves no map entry and a later binding can try again.
                    traversal.EnvironmentMap[instance.FormName + instance.ControlName] = control;

                    if (instance.CreateRenderTask)
                    {
                        RenderApplication app = traversal.EnvironmentMap.Get<RenderApplication>(RenderApplication.Identifier);
                        ControllableRenderTask crt = new ControllableRenderTask(renderManager, control, app.EnvironmentMap, instance.SharedInstanceCacheName, true);
                        // A TaskDelay of exactly 0.0 selects the undelayed AddTask overload; any
                        // other value is passed on as the delay.
                        if (instance.TaskDelay == 0.0)
                            app.AddTask(instance.TaskName, crt);
                        else
                            app.AddTask(instance.TaskName, crt, instance.TaskDelay);
                    }
                }
                else
                {
                    throw new KeyNotFoundException("No renderer binding found in environment map");
                }
            }
        }

        public void InitForPath(AbstractTraversal traversal) { }

        public ISg SetParameters(AbstractTraversal traversal) { return EmptyLeaf.Singleton; }

        public bool DisposeAndRemove(DisposeAndRemoveTraversal t)
        {
            return true;
        }
    }
}
