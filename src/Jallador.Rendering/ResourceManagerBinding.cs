/*
 * Configures resource management on a renderer that has already been bound. ResourceManagerBinding
 * is a property bag of per-frame upload limits, upload delays, resource pools, a minimum lifetime
 * and optional cache element data. The rule needs a renderer under RendererBinding.Identifier that
 * also implements IManagedRenderer. It may seed that renderer's DummyCacheElements from a profile
 * file or from the binding, then calls InitManagedRenderer with the binding's values.
 */
using System;
using Jallador.SceneGraph;
using Jallador.Algodat;
using Jallador.Control;
using Jallador.Runtime;
using System.IO;

namespace Jallador.Rendering
{
    public class ResourceManagerBinding : Instance
    {
        /// <summary>
        /// Several keys differ from the C# property names: DelayAfterTextureUpload is stored under
        /// "DelayTextureUpload" and DummyCacheElements under "CacheElements".
        /// </summary>
        public static class Property
        {
            public const string DummyElements = "CacheElements";
            public const string ResourceProfile = "ResourceProfile";
            public const string DummyUsage = "DummyUsage";
            public const string MaximumTextureUploadPerFrame = "MaxTUploadPerFrame";
            public const string MaximumBufferUploadPerFrame = "MaxBUploadPerFrame";
            public const string DelayTextureUpload = "DelayTextureUpload";
            public const string DelayBufferUpload = "DelayBufferUpload";
            public const string TextureResourcePool = "TexturePool";
            public const string BufferResourcePool = "BufferPool";
            public const string MinimumResourceLifetime = "MinimumResourceLifetime";
        }

        public const string Identifier = "ResourceManager";

        /// <summary>
        /// Once all assignments have run, the defaults are: texture pool Managed, buffer pool
        /// Default (the later assignment wins), no upload delays, Int64.MaxValue upload limits per
        /// frame, an empty profile path and a minimum lifetime of 50. DummyCacheElements and
        /// DummyUsage get no default.
        /// </summary>
        public ResourceManagerBinding() : base(Identifier)
        {
            this.TextureResourcePool = ResourcePool.Managed;
            this.BufferResourcePool = ResourcePool.Managed;
            this.DelayAfterTextureUpload = 0;
            this.DelayAfterBufferUpload = 0;
            this.TextureResourcePool = ResourcePool.Managed;
            this.BufferResourcePool = ResourcePool.Default;
            this.MaximumTextureUploadPerFrame = Int64.MaxValue;
            this.MaximumBufferUploadPerFrame = Int64.MaxValue;
            this.ResourceProfile = string.Empty;
            this.MinimumResourceLifetime = 50;
        }

        public CacheElements DummyCacheElements
        {
            get { return Get<CacheElements>(Property.DummyElements); }
            set { this[Property.DummyElements] = value; }
        }

        public long MaximumTextureUploadPerFrame
        {
            get { return Get<long>(Property.MaximumTextureUploadPerFrame); }
            set { this[Property.MaximumTextureUploadPerFrame] = value; }
        }

        public long MaximumBufferUploadPerFrame
        {
            get { return Get<long>(Property.MaximumBufferUploadPerFrame); }
            set { this[Property.MaximumBufferUploadPerFrame] = value; }
        }

        public string ResourceProfile
        {
            get { return Get<string>(Property.ResourceProfile); }
            set { this[Property.ResourceProfile] = value; }
        }

        public DummyUsage DummyUsage
        {
            get { return Get<DummyUsage>(Property.DummyUsage); }
            set { this[Property.DummyUsage] = value; }
        }

        public int DelayAfterTextureUpload
        {
            get { return Get<int>(Property.DelayTextureUpload); }
            set { this[Property.DelayTextureUpload] = value; }
        }

        public int DelayAfterBufferUpload
        {
            get { return Get<int>(Property.DelayBufferUpload); }
            set { this[Property.DelayBufferUpload] = value; }
        }

        public ResourcePool TextureResourcePool
        {
            get { return Get<ResourcePool>(Property.TextureResourcePool); }
            set { this[Property.TextureResourcePool] = value; }
        }

        public ResourcePool BufferResourcePool
        {
            get { return Get<ResourcePool>(Property.BufferResourcePool); }
            set { this[Property.BufferResourcePool] = value; }
        }

        public int MinimumResourceLifetime
        {
            get { return Get<int>(Property.MinimumResourceLifetime); }
            set { this[Property.MinimumResourceLifetime] = value; }
        }
    }

    [Rule(typeof(ResourceManagerBinding))]
    public class ResourceManagerRule : IRule, IDisposeAndRemove
    {
        public ResourceManagerRule(
            ResourceManagerBinding instance,
            AbstractTraversal traversal)
        {
            // With no renderer registered yet, the binding is skipped without error, so the
            // renderer binding must be processed before this one.
            if (traversal.EnvironmentMap.ContainsKey(RendererBinding.Identifier))
            {
                IRenderer renderManager = traversal.EnvironmentMap.GetRenderer(); 
                // A null result from the lookup is turned into an ArgumentException here.
                if (renderManager == null)
                    throw new ArgumentException("Could not get renderer");

                
                // Only renderers that implement IManagedRenderer support this; any other renderer
                // causes an InvalidOperationException.
                IManagedRenderer managedRenderManager = renderManager as IManagedRenderer;
                if (managedRenderManager == null)
                    throw new InvalidOperationException("Current renderer doesn't support Resource Management");

                // A profile path that names an existing file wins and is loaded as CacheElements.
                // Otherwise the binding's own DummyCacheElements is used if set; if neither
                // applies, the renderer's value is left unchanged. Either way the assignment
                // happens before InitManagedRenderer.
                if (instance.ResourceProfile != null && File.Exists(instance.ResourceProfile))
                    managedRenderManager.DummyCacheElements = Load.As<CacheElements>(instance.ResourceProfile);    

                else if (instance.DummyCacheElements != null)
                    managedRenderManager.DummyCacheElements = instance.DummyCacheElements;


                // Argument order: minimum lifetime, texture and buffer upload limits per frame,
                // texture and buffer upload delays, then texture and buffer pools.
                managedRenderManager.InitManagedRenderer(
                    instance.MinimumResourceLifetime,
                    instance.MaximumTextureUploadPerFrame,
                    instance.MaximumBufferUploadPerFrame,
                    instance.DelayAfterTextureUpload,
                    instance.DelayAfterBufferUpload,
                    instance.TextureResourcePool,
                    instance.BufferResourcePool
                );
            }
        }

        public void InitForPath(AbstractTraversal traversal) { }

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
