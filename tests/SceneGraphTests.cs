/*
 * Defines a small user node, Lamp, with its spec, rule and preset, plus a few helper nodes, then
 * checks how the scene graph library uses them. Each fact starts with NewState, which clears the
 * shared LampRule.Log and builds a traversal state whose renderer keeps statistics. The facts then
 * render, prepare, process, aggregate, dispose, save and load graphs. Most assertions read back
 * the lines that LampRule wrote to the log while the traversals ran.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Jallador.Algodat;
using Jallador.Math;
using Jallador.Rendering;
using Jallador.Rendering.StandIn;
using Jallador.Runtime;
using Jallador.SceneGraph;
using Xunit;

namespace Jallador.Tests
{
    #region A semantic node and its rule, as a user of the scene graph writes them

    /// <summary>
    /// A node whose fields live in the instance's string-keyed store, read through Get and written
    /// through the indexer; Identifier is the type key that rules and specs are looked up by.
    /// </summary>
    public class Lamp : Instance
    {
        public const string Identifier = "Lamp";
        public Lamp() : base(Identifier) { }
        public Lamp(string name, int power) : base(Identifier, name) { Power = power; }
        public int Power { get { return Get<int>("Power"); } set { this["Power"] = value; } }
        public ISg Child { get { return Get<ISg>("Child"); } set { this["Child"] = value; } }
    }

    /// <summary>
    /// Supplies the name and the user interface control id that the spec fact reads back.
    /// </summary>
    public class LampSpec : InstanceSpec
    {
        public LampSpec() { Name = "Lamp"; UserInterfaceControl = "LampPanel"; }

        public override IEnumerable<string> ValidateAndRepair(Instance instance, IEnumerable<string> changedFields)
        {
            var lamp = (Lamp)instance;
            // Repairs only when "Power" is among the changed fields and the value is negative. For
            // example, Power -3 with "Power" changed becomes 0 and the method returns {"Power"};
            // every other case reports nothing changed.
            if (!changedFields.Contains("Power") || lamp.Power >= 0) return Enumerable.Empty<string>();
            lamp.Power = 0;
            return new[] { "Power" };
        }
    }

    /// <summary>
    /// The Rule attribute ties this class to Lamp's identifier; the first fact checks that
    /// DefaultRenderingRules holds an entry for it.
    /// </summary>
    [Rule(typeof(Lamp))]
    public class LampRule : IRule, IRenderable, IDisposeResources, ISetDisposeAndRemoveSignal
    {
        /// <summary>
        /// Static, so it is shared by every fact; NewState clears it so that each fact's counts see
        /// only its own entries.
        /// </summary>
        public static List<string> Log = new List<string>();
        private Lamp m_lamp;

        /// <summary>
        /// Logs "created" and the instance name, so the facts can count how many rule objects the
        /// graph built.
        /// </summary>
        public LampRule(Lamp lamp, AbstractTraversal traversal) { m_lamp = lamp; Log.Add("created " + lamp.InstanceName); }

        /// <summary>
        /// Logs the last path component, so with per-path rules each path logs its own init line.
        /// </summary>
        public void InitForPath(AbstractTraversal t) { Log.Add("init " + t.Path.LastPath); }

        /// <summary>
        /// Returns the lamp's child, or EmptyLeaf.Singleton when none is set, so the traversal
        /// always has a node to continue into.
        /// </summary>
        public ISg SetParameters(AbstractTraversal t) { return m_lamp.Child ?? EmptyLeaf.Singleton; }

        public bool Render(RenderTraversal t)
        {
            // While rendering, this rule must be the active scope registered under the Lamp
            // identifier.
            Assert.Same(this, t.GetActiveScope<LampRule>(Lamp.Identifier));
            // Issues one draw call with a primitive count equal to Power; the viewport fact counts
            // these calls.
            t.Renderer.DrawPrimitives(GeometryMode.PointList, null, 0, m_lamp.Power, false);
            // Without a render target the viewport part of the log line stays empty, which is why
            // several assertions end in "viewport ".
            var target = t.RenderTargets.Count > 0 ? t.DefaultRenderTarget : null;
            // The eight corners of a cube of side 0.2 around the local origin, with each of x, y
            // and z taken from -0.1 and 0.1; this is the box tested against the clipping hull.
            var corners = new[] { -0.1, 0.1 }.SelectMany(x => new[] { -0.1, 0.1 }.SelectMany(y => new[] { -0.1, 0.1 }.Select(z => new V3d(x, y, z)))).ToArray();
            // The log line carries the world position of the local origin under the current
            // model-to-world transform, the result of the hull test, and the viewport written as
            // X,WidthxHeight.
            Log.Add(string.Format("render {0} at {1} visible {2} viewport {3}", m_lamp.InstanceName, t.ModelToWorldTransform.TransformPos(V3d.Zero),
                t.ClippingHullIntersectsAxisAlignedBoundingBox(corners), target == null ? "" : target.Viewport.X + "," + target.Viewport.Width + "x" + target.Viewport.Height));
            return true;
        }

        /// <summary>
        /// Preparation succeeds only for positive Power, so a graph that holds a lamp with Power 0
        /// fails to prepare.
        /// </summary>
        public bool PrepareRender(PrepareRenderTraversal t) { return m_lamp.Power > 0; }

        public bool DisposeAndRemove(DisposeAndRemoveTraversal t)
        {
            // Passes the child along so that removal can continue below this lamp; the result
            // tells whether the rule was actually dropped.
            var removed = t.TryDisposeAndRemoveRule(m_lamp, t, m_lamp.Child);
            Log.Add("dispose " + m_lamp.InstanceName + " " + removed);
            return removed;
        }

        public bool DisposeResources(DisposeResourcesTraversal t) { Log.Add("resources " + t.Resources.Count()); return true; }

        /// <summary>
        /// Calls the traversal's signal action once; the dispose fact counts exactly one call.
        /// </summary>
        public bool SetDisposeAndRemoveSignal(DisposeAndRemoveSignalTraversal t) { t.Parameter(); return true; }
    }

    /// <summary>Moves its child, accumulating or not.</summary>
    public class Translate : AbstractAttribute, ITraversable
    {
        /// <summary>
        /// Offset applied to the child.
        /// </summary>
        private V3d m_offset;
        /// <summary>
        /// Selects between PushTransform and PushTransformNonAccumulative in Traverse.
        /// </summary>
        private bool m_accumulate;

        public Translate(V3d offset, bool accumulate, ISg child) : base(child) { m_offset = offset; m_accumulate = accumulate; }

        /// <summary>
        /// Builds a pure translation by placing the offset in the last of the four vectors, with 1
        /// as its last entry; the trafo fact reads translations back from the forward matrix's C3
        /// column.
        /// </summary>
        static M44d Translation(V3d d)
        {
            return new M44d(new V4d(1, 0, 0, 0), new V4d(0, 1, 0, 0), new V4d(0, 0, 1, 0), new V4d(d.X, d.Y, d.Z, 1));
        }

        public new TResult Traverse<TInterface, TTraversal, TResult>(TTraversal traversal, Func<TInterface, TTraversal, TResult> fun)
            where TInterface : class where TTraversal : GenericTraversal<TInterface, TTraversal, TResult>
        {
            // The backward matrix translates by the negated offset, so it is the exact inverse of
            // the forward one.
            var trafo = new Trafo3d(Translation(m_offset), Translation(-m_offset));
            // Accumulating composes the offset with the transform already on the stack; the other
            // mode does not. For example, (1,0,0) accumulated, followed by a non-accumulative
            // (0,2,3), places the lamp at [0, 2, 3] and not at [1, 2, 3].
            if (m_accumulate) traversal.PushTransform(trafo); else traversal.PushTransformNonAccumulative(trafo);
            var result = m_child.Traverse(traversal, fun);
            // Popping after the child lets siblings see the outer transform again; the trafo fact
            // checks that the stack ends with a single entry.
            traversal.PopTransform();
            return result;
        }
    }

    public class Doubler : AbstractLeaf, IDataProcessor
    {
        public ProcessingData<int> In = new ProcessingData<int>(), Out = new ProcessingData<int>();
        /// <summary>
        /// Doubles whatever In holds when processed; a connected chain of two turns 3 into 12.
        /// </summary>
        public bool Process(AbstractTraversal t) { Out.Data = 2 * In.Data; return true; }
    }

    public class Weight : AbstractLeaf, IGetAggregator<int>
    {
        public int Value;
        /// <summary>
        /// The returned closure reads Value only when it is called, not when the aggregator is
        /// composed.
        /// </summary>
        public Func<int> ComposeAggregation(GetAggregatorTraversal<int> t) { return () => Value; }
    }

    public class Scale : IAttributeValue<int>
    {
        public static int Current = 1;
        /// <summary>
        /// Saves the old factor and multiplies the shared Current by ten while the attribute's
        /// subtree runs, so 1 becomes 10 inside the subtree.
        /// </summary>
        public int Push<TI, TT, TR>(GenericTraversal<TI, TT, TR> t) where TI : class where TT : GenericTraversal<TI, TT, TR> { var old = Current; Current *= 10; return old; }
        /// <summary>
        /// Restores the saved factor and passes the child's result through unchanged, which is why
        /// Current is back to 1 after the aggregation.
        /// </summary>
        public TR Pop<TI, TT, TR>(GenericTraversal<TI, TT, TR> t, int store, TR result) where TI : class where TT : GenericTraversal<TI, TT, TR> { Current = store; return result; }
    }

    public class LampPreset : Preset
    {
        public LampPreset() : base() { }
        /// <summary>
        /// Instances start with the preset name "bright", so lookups succeed only when the state's
        /// PresetMap holds that key.
        /// </summary>
        public override PresetInstance CreatePresetInstance() { return new PresetInstance("bright"); }
    }

    #endregion

    public class SceneGraphTests
    {
        static TraversalState NewState()
        {
            LampRule.Log.Clear();
            // Clears the static log first, so a fact that calls this again in the middle sees only
            // the entries logged afterwards.
            return new TraversalState { Renderer = new StandInRenderer(null) { RendererStatisticsEnabled = true } };
        }

        [Fact]
        public void RulesComeFromRuleClassesAndAreCachedPerInstanceAndPath()
        {
            Assert.True(RuleMap.DefaultRenderingRules.ContainsKey(Lamp.Identifier));
            var state = NewState();
            var lamp = new Lamp("a", 1);
            // The same lamp appears twice without a path attribute, so one rule is created and
            // reused for both renders.
            new Group(lamp, lamp).Render(state);
            Assert.Equal(1, LampRule.Log.Count(l => l.StartsWith("created")));
            Assert.Equal(2, LampRule.Log.Count(l => l.StartsWith("render a")));

            state = NewState();
            // With per-path rules for Lamp, each path component gets its own rule and init;
            // rendering the same graph a second time creates nothing new, so exactly four
            // non-render entries remain.
            state.UsePathForType.Add(Lamp.Identifier);
            var paths = new Group(new PushPathComponentAttribute("left", lamp), new PushPathComponentAttribute("right", lamp));
            paths.Render(state);
            paths.Render(state);
            Assert.Equal(new[] { "created a", "init left", "created a", "init right" }, LampRule.Log.Where(l => !l.StartsWith("render")));

            // The replacement map wraps the default LampRule creation with an extra log line;
            // RuleMapAttribute applies it only to lamp b, while lamp c still gets the default
            // rule.
            var other = new RuleMap { { Lamp.Identifier, new Rule((i, k, t, p) => { LampRule.Log.Add("other rule"); return new LampRule((Lamp)i, t); }) } };
            state = NewState();
            new Group(new RuleMapAttribute(other, new Lamp("b", 1)), new Lamp("c", 1)).Render(state);
            Assert.Equal(new[] { "other rule", "created b", "created c" }, LampRule.Log.Where(l => l.StartsWith("created") || l.StartsWith("other")));
        }

        [Fact]
        public void RenamedInstancesAndEmptyPathsKeepTheirOwnKeys()
        {
            var state = NewState();
            var lamp = new Lamp("d", 1);
            lamp.Render(state);
            // After renaming, the lamp is looked up under a new key, so a second rule is created.
            lamp.InstanceName = "e";
            lamp.Render(state);
            Assert.Equal(new[] { "created d", "created e" }, LampRule.Log.Where(l => l.StartsWith("created")));

            // Pushing onto the value taken from StringPath.Empty leaves later reads of
            // StringPath.Empty without entries.
            var copy = StringPath.Empty;
            copy.Push("left");
            Assert.Empty(StringPath.Empty.PathStack);
            var next = StringPath.Empty;
            next.Push("right");
            Assert.Equal("right", next.PathStack.Peek().E0);
        }

        [Fact]
        public void RenderTraversalDrawsOnTheRendererAndViewportIsRestored()
        {
            var state = NewState();
            // A 100 by 50 target; the lamp under RightHalf logs viewport 50,50x50, and the lamp
            // outside it logs the full 0,100x50.
            var target = state.Renderer.CreateRenderToTextureTarget(100, 50);
            state.RenderTargets.DefaultRenderTarget = target;
            var graph = new Group(new ViewportAttribute(ViewportAttribute.Mode.RightHalf, new Lamp("a", 3)), new Lamp("b", 0));
            graph.Render(state);
            state.Renderer.RendererStatistics.Reset();
            var output = new StringWriter();
            var console = Console.Out;
            // Print writes to the console, so the output is captured in a StringWriter and the
            // console writer is put back afterwards.
            Console.SetOut(output);
            state.Renderer.RendererStatistics.Print();
            Console.SetOut(console);
            Assert.Contains("DrawCallCount: 2", output.ToString());
            Assert.Contains("viewport 50,50", LampRule.Log.First(l => l.StartsWith("render a")));
            Assert.Contains("viewport 0,100x50", LampRule.Log.First(l => l.StartsWith("render b")));
            // The explicit X, Y, Width and Height set here override the fractional arguments,
            // giving viewport 30,120x90.
            new ViewportAttribute(0, 0, 1, 1, new Lamp("c", 1)) { Width = 120, Height = 90, X = 30, Y = 15 }.Render(state);
            Assert.Contains("viewport 30,120x90", LampRule.Log.First(l => l.StartsWith("render c")));
            // Fails because lamp b has Power 0 and LampRule.PrepareRender returns false for it.
            Assert.False(graph.PrepareRender(state));
            Assert.True(new Lamp("c", 1).PrepareRender(state));
        }

        [Fact]
        public void TrafoStackMovesChildrenAndCullsAgainstTheHull()
        {
            var state = NewState();
            var cam = new PerspectiveCamera(1, 1, 10, 1, state.Renderer) { ViewTrafo = new ControllableViewTrafo(new V3d(0, 0, -1), V3d.ZAxis, V3d.YAxis).Trafo };
            // The hull built from this camera decides visibility: the fact expects the lamp at z 4
            // to intersect it and the lamp at z -4 not to.
            state.ClippingInfo = new ClippingInfo(new FastHull3d(cam.GetHull()), cam.Location, 100, 0.01, Trafo3d.Identity, 1);
            new Group(
                new Translate(new V3d(0, 0, 4), true, new Lamp("ahead", 1)),
                new Translate(new V3d(0, 0, -4), true, new Lamp("behind", 1)),
                new Translate(new V3d(1, 0, 0), true, new Translate(new V3d(0, 2, 3), false, new Lamp("absolute", 1)))).Render(state);
            Assert.Contains("render ahead at [0, 0, 4] visible True viewport ", LampRule.Log);
            Assert.Contains("render behind at [0, 0, -4] visible False viewport ", LampRule.Log);
            Assert.Contains("render absolute at [0, 2, 3] visible True viewport ", LampRule.Log);
            Assert.Equal(Trafo3d.Identity.Forward.C3.XYZ, Assert.Single(state.TrafoStack).Forward.C3.XYZ);
        }

        [Fact]
        public void DisposeAndRemoveDropsCachedRules()
        {
            var state = NewState();
            var lamp = new Lamp("a", 1);
            var twice = new Group(lamp, new PushPathComponentAttribute("other", lamp));
            twice.Render(state);
            // The lamp was reached through two paths. The first call returns false, the second
            // true, and a third call with nothing left returns false.
            Assert.False(lamp.DisposeAndRemove(state, true, false));
            Assert.True(lamp.DisposeAndRemove(state, true, false));
            Assert.False(lamp.DisposeAndRemove(state));
            lamp.Render(state);
            // Rendering after the removal builds a new rule, so two rules were created in total.
            Assert.Equal(2, LampRule.Log.Count(l => l.StartsWith("created")));
            Assert.True(lamp.DisposeAndRemove(state));

            lamp.Render(state);
            int signals = 0;
            lamp.SetDisposeAndRemoveSignal(() => signals++, state);
            lamp.DisposeResources(state, new object[] { 1, 2 });
            // DisposeResources ran with two resources, and the signal set just before was raised
            // once.
            Assert.Equal(1, signals);
            Assert.Contains("resources 2", LampRule.Log);

            state = NewState();
            state.UsePathForType.Add(Lamp.Identifier);
            var left = new PushPathComponentAttribute("left", lamp);
            var paths = new Group(left, new PushPathComponentAttribute("right", lamp));
            paths.Render(state);
            // Disposes only the rule under the "left" path; the following dispose over the whole
            // group clears the rest, so the next render creates two more rules, four in all.
            Assert.True(left.DisposeAndRemove(state, false, true));
            paths.DisposeAndRemove(state);
            paths.Render(state);
            Assert.Equal(4, LampRule.Log.Count(l => l.StartsWith("created")));
        }

        [Fact]
        public void ProcessingAndAggregationWalkTheStructuralNodes()
        {
            var state = NewState();
            var first = new Doubler();
            var second = new Doubler();
            first.In.Data = 3;
            // second.In reads first.Out, and the group processes its children in order: 3 doubles
            // to 6, then 6 doubles to 12.
            second.In.Connect(first.Out);
            new Group(first, second).Process(state);
            Assert.Equal(12, second.Out.Data);

            var scaled = new List<int>();
            // The RootLeaf in the graph leads the aggregation to this semantic root. The sum is 1
            // from the first Weight plus 100 from the root, which gives 101; the Weight under the
            // switched-off attribute adds nothing.
            state.SemanticRoot = new Weight { Value = 100 };
            var graph = new Group(
                new Weight { Value = 1 },
                new OnOffAttribute(false, new Weight { Value = 1000 }),
                new OneValueAttribute<int>(new Scale(), new ActionLeaf(new ILeafAction[] { new RecordScale(scaled) })),
                new RootLeaf(),
                EmptyLeaf.Singleton);
            Assert.Equal(101, graph.GetAggregator(0, (a, b) => a + b, null, state)());
            // The action leaf ran once, inside Scale's subtree, where Current was 10.
            Assert.Equal(10, Assert.Single(scaled));
            Assert.Equal(1, Scale.Current);
            Assert.Equal(2, new Group(new HalfLeaf(new Weight())).DepthFirst().Count());
        }

        class RecordScale : ILeafAction
        {
            private List<int> m_list;
            public RecordScale(List<int> list) { m_list = list; }
            /// <summary>
            /// Records the factor in effect at the moment the leaf action runs.
            /// </summary>
            public void Perform(AbstractTraversal t) { m_list.Add(Scale.Current); }
        }

        [Fact]
        public void PresetsFillWhatAnInstanceLacks()
        {
            var state = NewState();
            var preset = new LampPreset();
            preset["Power"] = 5;
            preset["Size"] = "2.5";
            // A generator in place of a fixed value; reading "Count" yields a value within 3 to 4.
            preset["Count"] = new IntParameterGenerator(new Range1i(3, 4));
            state.PresetMap["bright"] = preset;
            var instance = preset.CreatePresetInstance();
            instance["Power"] = 9;
            // The instance's own value, 9, wins over the preset's 5.
            Assert.Equal(9, instance.Get<int>("Power", state));
            // A key found in neither the instance nor the preset falls back to the given default.
            Assert.Equal(7, instance.Get("Missing", state, 7));
            Assert.InRange(instance.Get<int>("Count", state), 3, 4);
            // The stored string "2.5" is parsed to a double.
            Assert.Equal(2.5, preset.GetDoubleFromString("Size", 0));
            Assert.Same(preset, instance.GetActivePreset(state));
            Assert.Equal("bright", instance.PresetName);
            var dim = new LampPreset();
            dim["Power"] = 1;
            state.PresetMap["dim"] = dim;
            var renamed = preset.CreatePresetInstance();
            // Changing PresetName redirects lookups to the "dim" preset, so Power reads as 1.
            renamed.PresetName = "dim";
            Assert.Equal(1, renamed.Get<int>("Power", state));
            Assert.Same(dim, renamed.GetActivePreset(state));
            // A preset name with no entry in the map leaves only the default, 3.
            Assert.Equal(3, new PresetInstance("none").Get("Power", state, 3));
            Assert.True(new BoolParameterGenerator(1).GetNewValue());
            Assert.InRange(new DoubleParameterGenerator(new Range1d(2, 3)).GetNewValue(), 2, 3);
        }

        [Fact]
        public void SpecsAreFoundByTypeAndRepairInstances()
        {
            var lamp = new Lamp("a", -3);
            var spec = lamp.Spec();
            Assert.Equal("Lamp", spec.Name);
            Assert.Equal("LampPanel", spec.GetUserInterfaceControlId());
            // The spec repairs the -3 given at construction to 0 and reports "Power" as changed.
            Assert.Equal(new[] { "Power" }, lamp.ValidateAndRepair(new[] { "Power" }));
            Assert.Equal(0, lamp.Power);
            // An instance with no repairing spec reports no changes.
            Assert.Empty(new PresetInstance("x").ValidateAndRepair(new[] { "Power" }));
        }

        [Fact]
        public void SceneGraphSavedToAFileLoadsBackEqual()
        {
            Assert.NotNull(Kernel.CQ);   // the start: runs the [Execute] methods (EmptyLeaf's decode factory)
            var file = Path.GetTempFileName();
            var shared = new Lamp("shared", 2);
            // The first lamp is referenced twice, directly from the group and as the second lamp's
            // child, so the load must keep it as a single object.
            var graph = new Group(shared, new OnOffAttribute(true, new Lamp("child", 4) { Child = shared }), EmptyLeaf.Singleton);
            graph.Save(file);
            var loaded = (Group)Load.As<ISg>(file);
            // The same temp path is reused; this save replaces the graph file.
            new PresetInstance("bright").Save(file);
            Assert.Equal("bright", Load.As<PresetInstance>(file).PresetName);
            File.Delete(file);

            var nodes = loaded.SubNodes.ToArray();
            var lamp = (Lamp)nodes[0];
            Assert.Equal("shared", lamp.InstanceName);
            Assert.Equal(2, lamp.Power);
            var child = (Lamp)((OnOffAttribute)nodes[1]).Child;
            Assert.True(((OnOffAttribute)nodes[1]).Value);
            Assert.Equal(4, child.Power);
            // Both references load as the same object.
            Assert.Same(lamp, child.Child);
            // The empty leaf comes back as the singleton itself, not as a copy.
            Assert.Same(EmptyLeaf.Singleton, nodes[2]);
            var state = NewState();
            loaded.Render(state);
            // The loaded graph renders under the identity transform, so the shared lamp sits at
            // the origin.
            Assert.Contains("render shared at [0, 0, 0] visible True viewport ", LampRule.Log);
        }
    }
}
