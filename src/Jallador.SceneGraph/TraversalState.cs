using System.Collections.Generic;
using System.Linq;
using Jallador.Algodat;
using Jallador.Control;
using Jallador.Math;
using Jallador.Rendering;
using Jallador.Rendering.Resources;
using Jallador.Runtime;

namespace Jallador.SceneGraph
{
    /// <summary>
    /// The state a traversal carries: caches, rule and preset maps, renderer and targets,
    /// the path, the trafo and clipping stacks and the scopes of the active rules.
    /// </summary>
    public class TraversalState
    {
        private Dictionary<Symbol, List<IRule>> m_scopes;

        /// <summary>
        /// The current path; a field, because Push/Pop change the struct in place.
        /// </summary>
        public StringPath Path;

        /// <summary>
        /// Culling, output, pass and streaming flags; a field, because traversals set its fields.
        /// </summary>
        public TraversalParameters Parameters;

        public TraversalState()
        {
            AllowRulesCreation = true;
            InstanceCache = new InstanceCache();
            Path = new StringPath(Enumerable.Empty<string>());
            RuleMap = RuleMap.DefaultRenderingRules.Copy();
            PresetMap = new PresetMap();
            EnvironmentMap = new EnvironmentMap();
            RenderTargets = new RenderTargetsMap();
            LightSources = new LightSources();
            UsePathForType = new HashSet<string>();
            TrafoStack = new Stack<Trafo3d>();
            TrafoStack.Push(Trafo3d.Identity);
            ClippingInfoStack = new Stack<ClippingInfo>();
            m_scopes = new Dictionary<Symbol, List<IRule>>();
        }

        /// <summary>
        /// A child state: it shares the caches, maps and stacks of the parent, but has its own
        /// <see cref="AllowRulesCreation"/>.
        /// </summary>
        public TraversalState(TraversalState parent)
        {
            AllowRulesCreation = parent.AllowRulesCreation;
            InstanceCache = parent.InstanceCache;
            Path = parent.Path;
            Parameters = parent.Parameters;
            RuleMap = parent.RuleMap;
            PresetMap = parent.PresetMap;
            EnvironmentMap = parent.EnvironmentMap;
            RenderTargets = parent.RenderTargets;
            LightSources = parent.LightSources;
            UsePathForType = parent.UsePathForType;
            TrafoStack = parent.TrafoStack;
            ClippingInfo = parent.ClippingInfo;
            ClippingInfoStack = parent.ClippingInfoStack;
            m_scopes = parent.m_scopes;
            Renderer = parent.Renderer;
            RenderingResourceManager = parent.RenderingResourceManager;
            Camera = parent.Camera;
            StateSet = parent.StateSet;
            SemanticRoot = parent.SemanticRoot;
            Surface = parent.Surface;
            CQ = parent.CQ;
        }

        public bool AllowRulesCreation { get; set; }

        public InstanceCache InstanceCache { get; set; }

        public RuleMap RuleMap { get; set; }

        public PresetMap PresetMap { get; set; }

        public IRenderer Renderer { get; set; }

        public IRenderingResourceManager RenderingResourceManager { get; set; }

        public RenderTargetsMap RenderTargets { get; set; }

        public ICamera Camera { get; set; }

        public StateSet StateSet { get; set; }

        /// <summary>
        /// The graph a <see cref="RootLeaf"/> re-enters.
        /// </summary>
        public ISg SemanticRoot { get; set; }

        public EnvironmentMap EnvironmentMap { get; set; }

        public ISg Surface { get; set; }

        public CommandQueue CQ { get; set; }

        public LightSources LightSources { get; set; }

        /// <summary>
        /// The instance types whose rules are cached per path.
        /// </summary>
        public HashSet<string> UsePathForType { get; private set; }

        /// <summary>
        /// Accumulated model-to-world trafos; the identity at the bottom.
        /// </summary>
        public Stack<Trafo3d> TrafoStack { get; private set; }

        public ClippingInfo ClippingInfo { get; set; }

        public Stack<ClippingInfo> ClippingInfoStack { get; private set; }

        /// <summary>
        /// Uses the given rules, unless the map is empty.
        /// </summary>
        public void SetNonEmptyRules(RuleMap rules)
        {
            if (rules != null && rules.Count > 0) RuleMap = rules;
        }

        public void SetParentEnvironmentMap(EnvironmentMap parent)
        {
            EnvironmentMap.Parent = parent;
        }

        #region Scopes of the active rules

        /// <summary>
        /// The innermost active rule of the given instance type, or default(TRule).
        /// </summary>
        public TRule GetActiveScope<TRule>(Symbol typeNameAsSymbol)
        {
            List<IRule> scope;
            if (typeNameAsSymbol == null || !m_scopes.TryGetValue(typeNameAsSymbol, out scope) || scope.Count == 0)
                return default(TRule);
            return (TRule)scope.Peek();
        }

        public void ScopeStackPush(Symbol typeNameAsSymbol, IRule rule)
        {
            List<IRule> scope;
            if (!m_scopes.TryGetValue(typeNameAsSymbol, out scope)) m_scopes[typeNameAsSymbol] = scope = new List<IRule>();
            scope.Push(rule);
        }

        public void ScopeStackPop(Symbol typeNameAsSymbol)
        {
            m_scopes[typeNameAsSymbol].Pop();
        }

        #endregion
    }
}
