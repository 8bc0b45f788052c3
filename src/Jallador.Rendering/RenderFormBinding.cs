/*
 * Creates windowed or fullscreen render forms from scene-graph bindings and offers typed lookups
 * for them. The rule's constructor needs a renderer registered under RendererBinding.Identifier.
 * It builds the view, optionally backed by a render-to-texture target, and stores it in the
 * environment map under the binding's Name, where GetRenderForm finds it later. If asked, it also
 * wraps the view in a ControllableRenderTask and adds that task to the RenderApplication found in
 * the same map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jallador.SceneGraph;
using Jallador.Algodat;
using Jallador.Control;
using Jallador.Runtime;

namespace Jallador.Rendering
{
    public static class RenderFormBindingExtensions
    {
        /// <summary>
        /// Typed lookup by name; RenderFormBindingRule stores each view under its binding's Name.
        /// </summary>
        public static IRenderView GetRenderForm(this EnvironmentMap environmentMap, string formName)
        {
            return environmentMap.Get<IRenderView>(formName);
        }

        /// <summary>
        /// Searches the application's own environment map instead of a traversal's.
        /// </summary>
        public static IRenderView GetRenderForm(this RenderApplication app, string formName)
        {
            return GetRenderForm(app.EnvironmentMap, formName);
        }

        public static IRenderTarget GetRenderTarget(this EnvironmentMap environmentMap, string name)
        {
            return environmentMap.Get<IRenderTarget>(name);
        }

        public static IRenderTarget GetRenderTarget(this RenderApplication app, string name)
        {
            return GetRenderTarget(app.EnvironmentMap, name);
        }
    }

    [Rule(typeof(RenderUI.RenderFormBinding))]
    public class RenderFormBindingRule : IRule, IDisposeAndRemove
    {
        public RenderFormBindingRule(
            RenderUI.RenderFormBinding instance,
            AbstractTraversal traversal
            )
        {
            // An existing entry under this name means the form was already created, so a second
            // binding with the same name is ignored.
            if (!traversal.EnvironmentMap.ContainsKey(instance.Name))
            {
                IRenderer renderManager;
                if (traversal.EnvironmentMap.TryGetValueOfType<IRenderer>(RendererBinding.Identifier, out renderManager))
                {
                    string title;

                    // The title falls back to Name only when no Title property is set on the
                    // binding at all.
                    if (instance.Contains("Title"))
                        title = instance.Title;
                    else
                        title = instance.Name;

                    IRenderTarget target = null;

                    // When no target is requested, target stays null and the form is created
                    // without one.
                    if (instance.CreateRenderTarget)
                        target = renderManager.CreateRenderToTextureTarget(instance.Width, instance.Height, instance.RenderTargetProperties);

                    IRenderView view;
                    if (instance.Fullscreen)
                        view = renderManager.CreateFullscreenRenderForm(instance.Width, instance.Height, title, target);
                    else
                        view = renderManager.CreateWindowedRenderForm(instance.Width, instance.Height, title, target);

                    traversal.EnvironmentMap[instance.Name] = view;

                    if (instance.CreateRenderTask)
                    {
                        // The RenderApplication must already be in the environment map, and the
                        // task receives the application's environment map.
                        RenderApplication app = traversal.EnvironmentMap.Get<RenderApplication>(RenderApplication.Identifier);
                        ControllableRenderTask crt = new ControllableRenderTask(renderManager, view, app.EnvironmentMap, instance.SharedInstanceCacheName, true);

                        // Flush the window, otherwise the SwapInterval does not work
                        crt.PostRendered += (a, b) => 
                        {
                            view.Flush();
                        };

                        // Exactly 0.0 selects the undelayed AddTask overload; any other value
                        // becomes the task delay.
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

        public void InitForPath(AbstractTraversal traversal)
        {
        }

        public ISg SetParameters(AbstractTraversal traversal)
        {
            return EmptyLeaf.Singleton;
        }

        public bool DisposeAndRemove(DisposeAndRemoveTraversal t)
        {
            return true;
        }
    }
}
