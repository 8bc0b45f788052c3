/*
 * Common state and helpers for a scene-graph traversal. Apart from the rule-creation policy,
 * everything is read from or written to one TraversalState, which is either shared with the caller
 * or copied at construction. The shortcut properties only forward to that state. Rule and preset
 * maps are scoped with push/pop pairs that restore overwritten entries, and the path is scoped by
 * pushing and popping names. Transform handling is left to derived classes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using Jallador.Algodat;
using Jallador.Control;
using Jallador.Math;
using Jallador.Runtime;
using Jallador.Rendering;
using Jallador.Rendering.Resources;

namespace Jallador.SceneGraph
{
    [Obsolete]
    public abstract class AbstractTraversal
    {
        #region Constructors

        /// <summary>
        /// AllowRulesCreation is virtual and is read here, before a derived constructor body has
        /// run, so an override must not depend on fields that body sets.
        /// </summary>
        public AbstractTraversal(TraversalState state)
        {
            if (state == null)
            {
                this.State = new TraversalState();
                return;
            }

            // The caller's state object is shared only when both this traversal and the state
            // allow rule creation. Otherwise a copy is made and rule creation is turned off on the
            // copy, which leaves the caller's flag untouched.
            if (this.AllowRulesCreation && state.AllowRulesCreation)
                this.State = state;
            else
            {
                this.State = new TraversalState(state);
                this.State.AllowRulesCreation = false;
            }
        }
        #endregion

        #region | Partial Member Access and Shortcuts

        public InstanceCache InstanceCache
        {
            get { return State.InstanceCache; }
        }

        public StringPath Path
        {
            get { return State.Path; }
        }

        public RuleMap RuleMap
        {
            get { return State.RuleMap; }
        }

        public PresetMap PresetMap
        {
            get { return State.PresetMap; }
        }

        public IRenderer Renderer
        {
            get { return State.Renderer; }
        }

        public IRenderingResourceManager RenderingResourceManager
        {
            get { return State.RenderingResourceManager; }
        }

        public IRenderTarget DefaultRenderTarget
        {
            get { return State.RenderTargets.DefaultRenderTarget; }
        }

        public RenderTargetsMap RenderTargets
        {
            get { return State.RenderTargets; }
            set { State.RenderTargets = value; }
        }

        public ICamera Camera
        {
            get { return State.Camera; }
        }

        public StateSet Controllers
        {
            get { return State.StateSet; }
        }

        public ISg Root
        {
            get { return State.SemanticRoot; }
        }

        public EnvironmentMap EnvironmentMap
        {
            get { return State.EnvironmentMap; }
        }

        public ISg Surface
        {
            get { return State.Surface; }
        }

        public CommandQueue CQ
        {
            get { return State.CQ; }
        }

        public LightSources LightSources
        {
            get { return State.LightSources; }
        }

        #endregion



        #region | General members

        /// <summary>
        /// Assigned only in the constructor. The reference never changes, but the push/pop helpers
        /// mutate its contents.
        /// </summary>
        public readonly TraversalState State;

        #endregion


        #region Virtual Properties

        public virtual bool IsTrafoStackTraversal
        {
            get { return false; }
        }

        public virtual bool AllowRulesCreation
        {
            get { return true; }
        }

        #endregion

        #region Parameterized Member Access

        public TRule GetActiveScope<TRule>(Symbol typeNameAsSymbol)
        {
            return State.GetActiveScope<TRule>(typeNameAsSymbol);
        }

        public TRule GetActiveScope<TRule>(string typeName)
        {
            return State.GetActiveScope<TRule>(Symbol.Create(typeName));
        }

        #endregion




        #region Rule State Management

        /// <summary>
        /// Removes the instance's cache entry, keyed by its symbol. The string path takes part only
        /// when usePath is set and the instance's type name is listed in UsePathForType. The
        /// removed value is discarded, and the result is whatever InstanceCache.Del reports.
        /// </summary>
        public bool TryDisposeAndRemoveRule(Instance instance, StringPath stringPath, bool useRefCount, bool usePath)
        {
            InstanceValue value;
            return
                State.InstanceCache.Del(
                    instance.InstanceNameAsSymbol,
                    stringPath,
                    (usePath && State.UsePathForType.Contains(instance.TypeName)),
                    useRefCount,
                    out value
                );
        }

        public bool TryDisposeAndRemoveRule(Instance instance, DisposeAndRemoveTraversal t)
        {
            return
                TryDisposeAndRemoveRule(instance, t.Path, t.Parameters.UseRefCounts, t.Parameters.UsePaths);
        }

        /// <summary>
        /// The child sub-graph is disposed only when the rule removal succeeded and the parameters
        /// ask for sub-graph disposal.
        /// </summary>
        public bool TryDisposeAndRemoveRule(Instance instance, DisposeAndRemoveTraversal t, ISg childSceneGraph)
        {
            bool rc =
                TryDisposeAndRemoveRule(instance, t.Path, t.Parameters.UseRefCounts, t.Parameters.UsePaths);

            if (rc && childSceneGraph != null && t.Parameters.DisposeSubSceneGraphs)
                childSceneGraph.DisposeAndRemove(t);

            return rc;
        }


        /// <summary>
        /// Unlike the single-child overload, this one does not consult DisposeSubSceneGraphs: after
        /// a successful removal it disposes every non-null child.
        /// </summary>
        public bool TryDisposeAndRemoveRule(
            Instance instance,
            DisposeAndRemoveTraversal t,
            IEnumerable<ISg> childSceneGraphs)
        {
            bool rc =
                TryDisposeAndRemoveRule(instance, t.Path, t.Parameters.UseRefCounts, t.Parameters.UsePaths);


            if (rc && childSceneGraphs != null)
                foreach (ISg sg in childSceneGraphs)
                    if (sg != null)
                        sg.DisposeAndRemove(t);

            return rc;
        }

        public bool TryDisposeAndRemoveRule(Instance instance, DisposeAndRemoveTraversal t, params ISg[] childSceneGraphs)
        {
            return
                TryDisposeAndRemoveRule(instance, t, childSceneGraphs.ToIEnumerableOfT<ISg>());
        }

        /// <summary>
        /// Overlays ruleMap onto the current map and returns the entries it overwrote; pass those
        /// to PopRuleMap together with the same ruleMap. Example: with current {a:1}, pushing {a:2,
        /// b:3} returns {a:1} and leaves {a:2, b:3}. Popping then removes a and b and re-adds a:1.
        /// Nested pushes must be popped in reverse order.
        /// </summary>
        public RuleMap PushRuleMap(RuleMap ruleMap)
        {
            RuleMap rc = new RuleMap();

            foreach (var entry in ruleMap)
            {
                Rule stored;
                if (this.RuleMap.TryGetValue(entry.Key, out stored))
                    rc.Add(entry.Key, stored);

                this.RuleMap[entry.Key] = entry.Value;
            }

            return rc;
        }

        /// <summary>
        /// Every pushed key is removed before the saved entries are re-added, so Add never meets a
        /// key that is still present.
        /// </summary>
        public void PopRuleMap(RuleMap ruleMap, RuleMap ruleMapStore)
        {
            foreach (var entry in ruleMap)
                this.RuleMap.Remove(entry.Key);

            foreach (var entry in ruleMapStore)
                this.RuleMap.Add(entry.Key, entry.Value);
        }

        /// <summary>
        /// Same overlay scheme as PushRuleMap, applied to the preset map; pair it with
        /// PopPresetMap.
        /// </summary>
        public PresetMap PushPresetMap(PresetMap presetMap)
        {
            PresetMap rc = new PresetMap();

            foreach (var entry in presetMap)
            {
                Preset stored;
                if (this.PresetMap.TryGetValue(entry.Key, out stored))
                    rc.Add(entry.Key, stored);

                this.PresetMap[entry.Key] = entry.Value;
            }

            return rc;
        }

        public void PopPresetMap(PresetMap presetMap, PresetMap presetMapStore)
        {
            foreach (var entry in presetMap)
                this.PresetMap.Remove(entry.Key);

            foreach (var entry in presetMapStore)
                this.PresetMap.Add(entry.Key, entry.Value);
        }

        #endregion

        /// <summary>
        /// Each PushPathComponent needs a matching PopPathComponent so that Path keeps describing
        /// the current position.
        /// </summary>
        public void PushPathComponent(string name) { State.Path.Push(name); }
        public void PopPathComponent() { State.Path.Pop(); }

        /// <summary>
        /// Both transforms read the top of TrafoStack: its backward part maps world to model, and
        /// its forward part maps model to world.
        /// </summary>
        public M44d WorldToModelTransform { get { return State.TrafoStack.Peek().Backward; } }
        public M44d ModelToWorldTransform { get { return State.TrafoStack.Peek().Forward; } }

        /// <summary>
        /// Derived traversals decide whether these calls touch TrafoStack at all.
        /// </summary>
        public abstract void PushTransform(Trafo3d trafo);
        public abstract void PushTransformNonAccumulative(Trafo3d trafo);
        public abstract void PopTransform();
        public Trafo3d CurrentTrafo3d { get { return State.TrafoStack.Peek(); } }
    }
}
