/*
 * Describes and creates the renderer that the other bindings depend on. RendererBinding is a
 * property bag whose values live under the string keys in Property. The rule instantiates the
 * configured Type by reflection, registers the result under RendererBinding.Identifier in the
 * environment map and copies the remaining settings onto it. Later code retrieves it through
 * GetRenderer or the same identifier.
 */
using System;
using Jallador.SceneGraph;
using Jallador.Algodat;
using Jallador.Runtime;

namespace Jallador.Rendering
{
    public class RendererBinding : Instance
    {
        /// <summary>
        /// The key string, not the C# property name, is what gets stored and read; for example,
        /// ForceImmediateRendering lives under "ImmediateRendering".
        /// </summary>
        public static class Property
        {
            public const string Type = "Type";
            public const string ForceImmediateRendering = "ImmediateRendering";
            public const string RendererStatisticsEnabled = "RendererStatisticsEnabled";
            public const string AntiAliasingMode = "AntiAliasingMode";
            public const string ForceBufferDisposal = "ForceBufferDisposal";
            public const string RendererInitProperties = "RendererInitProperties";
        }

        public const string Identifier = "RendererBinding";

        /// <summary>
        /// Defaults: immediate rendering on, statistics off, anti-aliasing off, no forced buffer
        /// disposal and null init properties. Type gets no default, and Activator.CreateInstance
        /// rejects a null type.
        /// </summary>
        public RendererBinding() : base(Identifier)
        {
            this.ForceImmediateRendering = true;
            this.RendererStatisticsEnabled = false;
            this.AntiAliasingMode = AntiAliasingMode.Off;
            this.ForceBufferDisposal = false;
            this.RendererInitProperties = null;
        }

        public Type Type
        {
            get { return Get<Type>(Property.Type); }
            set { this[Property.Type] = value; }
        }

        public bool ForceImmediateRendering
        {
            get { return Get<bool>(Property.ForceImmediateRendering); }
            set { this[Property.ForceImmediateRendering] = value; }
        }

        public bool RendererStatisticsEnabled
        {
            get { return Get<bool>(Property.RendererStatisticsEnabled); }
            set { this[Property.RendererStatisticsEnabled] = value; }
        }

        public AntiAliasingMode AntiAliasingMode
        {
            get { return Get<AntiAliasingMode>(Property.AntiAliasingMode); }
            set { this[Property.AntiAliasingMode] = value; }
        }

        public bool ForceBufferDisposal
        {
            get { return Get<bool>(Property.ForceBufferDisposal); }
            set { this[Property.ForceBufferDisposal] = value; }
        }

        public RendererInitProperties RendererInitProperties
        {
            get { return Get<RendererInitProperties>(Property.RendererInitProperties); }
            set { this[Property.RendererInitProperties] = value; }
        }
    }

    public static class RendererBindingExtensions
    {
        /// <summary>
        /// Returns the renderer that RendererBindingRule registered under
        /// RendererBinding.Identifier.
        /// </summary>
        public static IRenderer GetRenderer(this EnvironmentMap environmentMap)
        {
            return environmentMap.Get<IRenderer>(RendererBinding.Identifier);
        }
    }

    [Rule(typeof(RendererBinding))]
    public class RendererBindingRule : IRule, IDisposeAndRemove
    {
        public RendererBindingRule(
            RendererBinding instance,
            AbstractTraversal traversal)
        {
            // Only the first renderer binding takes effect; once a renderer is registered, any
            // later binding, settings included, is ignored.
            if (!traversal.EnvironmentMap.ContainsKey(RendererBinding.Identifier))
            {
                // Type needs a constructor that takes a single argument, the
                // RendererInitProperties, which are null by default. If the created object is not
                // an IRenderer, the as-cast yields null and triggers the ArgumentException.
                IRenderer renderManager = Activator.CreateInstance(
                    instance.Type,
                    new object[] { instance.RendererInitProperties }) as IRenderer;
                if (renderManager == null)
                    throw new ArgumentException("Can not bind this type as a renderer");
                    
                // The renderer goes into the map first, and its four settings are assigned to it
                // afterwards.
                traversal.EnvironmentMap[RendererBinding.Identifier] = renderManager;

                renderManager.ForceImmediateRendering = instance.ForceImmediateRendering;
                renderManager.RendererStatisticsEnabled = instance.RendererStatisticsEnabled;
                renderManager.AntiAliasingMode = instance.AntiAliasingMode;
                renderManager.ForceBufferDisposal = instance.ForceBufferDisposal;
            }
        }

        public void InitForPath(AbstractTraversal traversal) { }

        public ISg SetParameters(AbstractTraversal traversal) { return EmptyLeaf.Singleton;  }

        public bool DisposeAndRemove(DisposeAndRemoveTraversal t)
        {
            return true;
        }
    }
}
