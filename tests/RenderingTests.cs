using System;
using System.Drawing;
using System.Linq;
using Jallador.Math;
using Jallador.Rendering;
using Jallador.Rendering.Resources;
using Jallador.Rendering.StandIn;
using Jallador.Runtime;
using Xunit;

namespace Jallador.Tests
{
    public class RenderingTests
    {
        static readonly IRenderer s_renderer = new StandInRenderer(new RendererInitProperties());

        /// <summary>Projects a view-space point to normalised device coordinates.</summary>
        static V3d Project(M44d m, V3d p)
        {
            // Treats the matrix as acting on the column (x, y, z, 1): row 3 gives w, and each
            // other row is divided by it.
            double w = m.M30 * p.X + m.M31 * p.Y + m.M32 * p.Z + m.M33;
            return new V3d((m.M00 * p.X + m.M01 * p.Y + m.M02 * p.Z + m.M03) / w,
                           (m.M10 * p.X + m.M11 * p.Y + m.M12 * p.Z + m.M13) / w,
                           (m.M20 * p.X + m.M21 * p.Y + m.M22 * p.Z + m.M23) / w);
        }

        static void Near(double expected, double actual) { Assert.InRange(actual, expected - 1e-9, expected + 1e-9); }

        static void Near(V3d expected, V3d actual) { Near(expected.X, actual.X); Near(expected.Y, actual.Y); Near(expected.Z, actual.Z); }

        [Fact]
        public void PerspectiveCameraKeepsItsProjectionAndPicks()
        {
            // The near plane at distance 1 is 2 wide and 1 high. NDC z runs from 0 at the near
            // plane to 1 at the far plane at 100.
            var cam = new PerspectiveCamera(System.Math.PI / 2, 1, 100, 2, s_renderer);
            // 90 degrees horizontal: the near plane is 2 wide and 1 high
            Near(new V3d(1, 1, 0), Project(cam.ProjectionTransform, new V3d(1, 0.5, 1)));
            Near(1, Project(cam.ProjectionTransform, new V3d(0, 0, 100)).Z);
            cam.FarDistance.Val = 10;
            Near(1, Project(cam.ProjectionTransform, new V3d(0, 0, 10)).Z);
            cam.AspectRatio.Val = 1;
            Near(1, Project(cam.ProjectionTransform, new V3d(0, 1, 1)).Y);
            cam.NearDistance.Val = 2;
            // The field of view stays 90 degrees, so with near distance 2 the near plane's
            // half-width is 2 and (2,0,2) lands on the right edge.
            Near(new V3d(1, 0, 0), Project(cam.ProjectionTransform, new V3d(2, 0, 2)));

            var view = new ControllableViewTrafo(new V3d(0, 0, 5), new V3d(0, 0, -1), V3d.YAxis);
            cam.ViewTrafo = view.Trafo;
            // The centre pixel (49,49) of a 99 by 99 window gives the axis ray from the eye.
            var centre = cam.CalculatePickRay(new V2i(49, 49), new V2i(99, 99));
            Near(new V3d(0, 0, 5), centre.Origin);
            Near(new V3d(0, 0, -1), centre.Direction);
            var corner = cam.CalculatePickRay(new V2d(100, 0), new V2i(100, 100));
            var hit = corner.Origin + corner.Direction * (5 / -corner.Direction.Z);
            // The ray through the top-right corner hits z = 0 five units away. A 90-degree view at
            // aspect 1 spans ±5 there, so the hit is (5,5,0).
            Near(new V3d(5, 5, 0), hit);

            var clone = (PerspectiveCamera)new PerspectiveCamera(System.Math.PI / 2, new Box2d { Min = new V2d(0.5, 0), Max = new V2d(1, 1) }, 1, 10, 1, s_renderer).Clone();
            Near(System.Math.PI / 2, clone.FullWindowHorizontalFieldOfViewInRadians);

            // the field of view of a sub-window: the right half of a 90 degree view spans 45 degrees
            var half = new PerspectiveCamera(System.Math.PI / 2, new Box2d { Min = new V2d(0.5, 0), Max = new V2d(1, 1) }, 1, 10, 1, s_renderer);
            // The window covers x from 0.5 to 1, the right half, so its own field of view is 45
            // degrees while the full window keeps 90.
            Near(System.Math.PI / 4, half.HorizontalFieldOfViewInRadians);
            half.HorizontalFieldOfViewInRadians = System.Math.PI / 4;
            Near(System.Math.PI / 2, half.FullWindowHorizontalFieldOfViewInRadians);
            // The sub-window's left edge is the full view's centre, so (0,1,1) maps to x = -1.
            Near(new V3d(-1, 1, 0), Project(half.ProjectionTransform, new V3d(0, 1, 1)));
            half.VerticalFieldOfViewInRadians = System.Math.PI / 2;
            Near(System.Math.PI / 2, half.FullWindowVerticalFieldOfViewInRadians);
        }

        [Fact]
        public void OrthoCameraCouplesWidthAndHeight()
        {
            // Width 4 at aspect 2 gives height 2; setting height 3 then forces width 3 * 2 = 6.
            var cam = new OrthoCamera(4, 1, 11, 2, s_renderer);
            Near(2, cam.Height.Val);
            cam.Height.Val = 3;
            Near(6, cam.Width.Val);
            Near(new V3d(1, 1, 1), Project(cam.ProjectionTransform, new V3d(3, 1.5, 11)));

            cam.ViewTrafo = new ControllableViewTrafo(new V3d(0, 0, -1), V3d.ZAxis, V3d.YAxis).Trafo;
            var ray = cam.CalculatePickRay(new V2i(0, 0), new V2i(60, 30));
            Near(V3d.ZAxis, ray.Direction);
            // Pixels are 6/60 = 0.1 wide, so the first pixel centre sits 0.05 in from the corner
            // (3, 1.5). The origin lies on the near plane, z = -1 + 1 = 0.
            Near(new V3d(2.95, 1.45, 0), ray.Origin);   // the top left pixel: right is -x

            // a sub-window: the right half of the view
            var half = new OrthoCamera(4, new Box2d { Min = new V2d(0.5, 0), Max = new V2d(1, 1) }, 1, 11, 2, s_renderer);
            // The right half of width 4 spans x from 0 to 2, so x = 0 is its left edge, -1, and x
            // = 2 its right edge, 1.
            Near(new V3d(-1, -1, 0), Project(half.ProjectionTransform, new V3d(0, -1, 1)));
            Near(new V3d(1, 1, 1), Project(half.ProjectionTransform, new V3d(2, 1, 11)));
            half.ViewTrafo = cam.ViewTrafo;
            // Over the half window, a pixel is 2/60 = 1/30 wide, so the first centre is at x =
            // -1/60 (right is -x) and y = 1 - 1/30 = 29/30.
            Near(new V3d(-1.0 / 60, 29.0 / 30, 0), half.CalculatePickRay(new V2i(0, 0), new V2i(60, 30)).Origin);
            half.Window = Box2d.Unit;
            // Resetting the window to the unit box puts x = 0 back at the centre.
            Near(0, Project(half.ProjectionTransform, new V3d(0, -1, 1)).X);
        }

        [Fact]
        public void HullPlanesPointOutwardAndFrustumHelperAgrees()
        {
            var view = new ControllableViewTrafo(new V3d(1, 2, 3), V3d.XAxis, V3d.ZAxis);
            var perspective = new PerspectiveCamera(1.2, 1, 50, 1.5, s_renderer) { ViewTrafo = view.Trafo };
            var ortho = new OrthoCamera(8, 1, 50, 2, s_renderer) { ViewTrafo = view.Trafo };
            // The camera sits at (1,2,3) looking along +x, so this point is 10 units straight
            // ahead.
            var inside = new V3d(11, 2, 3);
            foreach (var hull in new[] { perspective.GetHull(), ortho.GetHull() })
            {
                Assert.Equal(6, hull.Planes.Length);
                Assert.All(hull.Planes, p => Assert.True(p.Height(inside) < 0));
                // Planes[1] is the far plane: (60,2,3) lies 59 ahead, past the far distance 50.
                Assert.True(hull.Planes[1].Height(new V3d(60, 2, 3)) > 0);
                Assert.Contains(hull.Planes, p => p.Height(new V3d(11, 2, 40)) > 0);
            }

            var frustum = new CameraFrustumHelper(view, perspective);
            var corners = frustum.GetCorners();
            Assert.Equal(8, corners.Length);
            var box = frustum.BoundingBox3d;
            Assert.All(corners, c => Assert.True(c.X >= box.Min.X && c.X <= box.Max.X && c.Z >= box.Min.Z && c.Z <= box.Max.Z));
            // The farthest corner is 1 + 50 = 51 along x.
            Near(51, box.Max.X);
            // Planes[2] is the left plane and Planes[5] the top plane, the same normals that the
            // frustum helper returns.
            Near(perspective.GetHull().Planes[2].Normal, frustum.GetNormal(FrustumSide.Left));
            Near(perspective.GetHull().Planes[5].Normal, frustum.GetNormal(FrustumSide.Top));
        }

        [Fact]
        public void ViewTrafoStaysOrthonormal()
        {
            var view = new ControllableViewTrafo();
            // The backward matrix's first column is the right vector.
            Near(view.Right.Val, view.Trafo.Backward.C0.XYZ);   // the default pose: right is -x
            int changes = 0;
            view.Changed += (s, e) => changes++;
            view.Location.Val = new V3d(0, 0, 1);
            view.LookAt.Val = new V3d(3, 0, 1);
            Near(V3d.XAxis, view.Forward.Val);
            Near(V3d.ZAxis, view.Right.Val);
            Near(V3d.YAxis, view.Up.Val);
            // The view looks along +x from (0,0,1), so (2,0,1) lies 2 ahead, at view z = 2.
            Near(new V3d(0, 0, 2), view.Trafo.Forward.TransformPos(new V3d(2, 0, 1)));

            view.Forward.Val = new V3d(0, 1, 1);
            // Forward values are normalised on set.
            Near(new V3d(0, System.Math.Sqrt(0.5), System.Math.Sqrt(0.5)), view.Forward.Val);
            view.LevelViewingDirection();
            Near(0, view.Forward.Val.Dot(view.Sky.Val));
            var generation = view.Generation;
            // Setting an unchanged value does not advance Generation.
            view.Forward.Val = view.Forward.Val;
            Assert.Equal(generation, view.Generation);

            var before = view.Forward.Val;
            view.TurnRight90Degrees();
            Near(0, view.Forward.Val.Dot(before));
            var clone = view.Clone();
            Near(view.Forward.Val, clone.Forward.Val);
            Near(view.Trafo.Backward.C0.XYZ, clone.Trafo.Backward.C0.XYZ);
            Assert.True(changes > 3);
        }

        [Fact]
        public void ClippingInfoMovesIntoTheLocalFrame()
        {
            var cam = new PerspectiveCamera(1, 1, 10, 1, s_renderer) { ViewTrafo = new ControllableViewTrafo(new V3d(0, 0, -1), V3d.ZAxis, V3d.YAxis).Trafo };
            // The clipping data starts in world space from the hull of a camera at (0,0,-1)
            // looking along +z.
            var info = new ClippingInfo(new FastHull3d(cam.GetHull()), V3d.Zero, 100, 0.01, Trafo3d.Identity, 1);
            var model = new ControllableViewTrafo(new V3d(0, 0, 5), V3d.XAxis, V3d.YAxis).Trafo.Inverse; // model to world
            // Transformed moves the hull and the location into the model's frame through the model
            // trafo's backward matrix.
            var local = info.Transformed(model, 2);
            Near(model.Backward.TransformPos(V3d.Zero), local.Location);
            // The box around world (0,0,5) lies 6 units in front of the camera and is inside; the
            // box around (0,0,-5) lies behind it and is outside.
            Assert.True(local.FastHull.IntersectsAxisAlignedBox(Box(model.Backward.TransformPos(new V3d(0, 0, 5)))));
            Assert.False(local.FastHull.IntersectsAxisAlignedBox(Box(model.Backward.TransformPos(new V3d(0, 0, -5)))));
        }

        static V3d[] Box(V3d c)
        {
            // The eight corners of a cube with half-size 0.1 around c.
            return new[] { -0.1, 0.1 }.SelectMany(x => new[] { -0.1, 0.1 }.SelectMany(y => new[] { -0.1, 0.1 }.Select(z => c + new V3d(x, y, z)))).ToArray();
        }

        [Fact]
        public void LightSourcesKeepStacksNamesAndPaddedArrays()
        {
            var lights = new LightSources();
            var red = new PointLight(new V3d(1, 0, 0), new C4f(1, 0, 0, 1)) { Name = Symbol.Create("red") };
            lights.Push(red);
            lights.Push(new PointLight(new V3d(2, 0, 0)));
            // The position array is padded to the requested length. With a length of one it holds
            // the light pushed last.
            Assert.Equal(3, lights.GetPointLightsPos(3).Length);
            Assert.Equal(new V3d(2, 0, 0), lights.GetPointLightsPos(1)[0]);
            Assert.Equal(LightSourceType.Point, lights.GetLightByName(Symbol.Create("red")).LightSourceType);

            ILightSource boxed = red;
            // User info is stored per light under a symbol key and read back with its type.
            boxed.SetUserInfo(Symbol.Create("shadow"), 7);
            Assert.Equal(7, boxed.GetUserInfo<int>(Symbol.Create("shadow")));

            lights.RemoveAll();
            Assert.Null(lights.GetLightByName(Symbol.Create("red")));
            // RemoveAll drops the name lookup too.
            Assert.False(lights.IsDirectionalLightEnabled(0));
        }

        [Fact]
        public void StatisticsCountTheDrawCallsOfAFrame()
        {
            var renderer = new StandInRenderer(null) { RendererStatisticsEnabled = true };
            renderer.DrawPrimitives(GeometryMode.TriangleList, null, 0, 4, false);
            renderer.DrawPrimitives(GeometryMode.TriangleList, null, 0, 2, false);
            // After Reset, Print still reports the two calls and 4 + 2 = 6 primitives, so the
            // printed figures are those of the frame that Reset closed.
            renderer.RendererStatistics.Reset();
            var output = new System.IO.StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            renderer.RendererStatistics.Print();
            Console.SetOut(console);
            Assert.Contains("DrawCallCount: 2", output.ToString());
            Assert.Contains("PrimitiveCount: 6", output.ToString());
        }

        [Fact]
        public void GeometryAndSemanticArithmetic()
        {
            // A strip of 6 vertices gives 6 - 2 = 4 triangles; 2 listed triangles take 6 elements.
            Assert.Equal(4, GeometryMode.TriangleStrip.PrimitiveCount(6));
            Assert.Equal(6, GeometryMode.TriangleList.ElementCount(2));
            // Line lists use pairs of elements, so an element offset of 6 is primitive offset 3;
            // triangle primitive 2 starts at element 6.
            Assert.Equal(3, GeometryMode.LineList.PrimitiveOffset(6));
            Assert.Equal(6, GeometryMode.TriangleList.ElementOffset(2));
            // The semantic packs a base kind, an index and a per-instance flag. ExtractSemantic
            // drops only the flag.
            var semantic = ShaderSemantic.TexCoord3 | ShaderSemantic.PerInstance;
            Assert.Equal(3, ShaderSematicHelpers.ExtractIndex(semantic));
            Assert.Equal(ShaderSemantic.TexCoord, ShaderSematicHelpers.ExtractBaseSemantic(semantic));
            Assert.Equal(ShaderSemantic.TexCoord3, ShaderSematicHelpers.ExtractSemantic(semantic));
            Assert.True(ShaderSematicHelpers.IsPerInstance(semantic));
        }

        [Fact]
        public void DrawShadedPrimitivesRunsEachPassWhileBound()
        {
            var surface = s_renderer.CreateSurface("Simple", null, "", null, null);
            int drawn = 0;
            // The action runs once across the full pass range 0 to Passes - 1, each time while a
            // pass is bound.
            surface.DrawShadedPrimitives(new Range1i(0, surface.Passes - 1), () => drawn++, new RenderTargetsMap());
            Assert.Equal(1, drawn);
            // Once the call returns the surface is unbound, so BeginPass here throws.
            Assert.Throws<InvalidOperationException>(() => surface.BeginPass(0, null));   // unbound again
        }

        [Fact]
        public void TargetsAndDescriptors()
        {
            var target = s_renderer.CreateRenderToTextureTarget(8, 4);
            var targets = new RenderTargetsMap { DefaultRenderTarget = target };
            Assert.Same(target, targets[RenderTargetsMap.Property.ImageOutput]);
            Assert.Equal(new V2i(8, 4), targets.DefaultRenderTarget.GetSize());
            target.BackgroundColor = new C4f(0, 0, 1, 1);
            // Setting the background fills the target image, so the last pixel (7,3) is blue.
            Assert.Equal(Color.Blue.ToArgb(), ((Bitmap)target.Image).GetPixel(7, 3).ToArgb());

            Assert.Equal(RenderTargetFormats.Default, new RenderTargetProperties().Format);
            // Write CPU access with Default usage is rejected; the same flags with Dynamic usage
            // are accepted.
            Assert.Throws<ArgumentException>(() => new BufferProperties(true, BindFlags.VertexBuffer, CpuAccessFlags.Write, ResourceUsage.Default));
            var concrete = new ConcreteBufferProperties(new BufferProperties(true, BindFlags.VertexBuffer, CpuAccessFlags.Write, ResourceUsage.Dynamic));
            Assert.True(concrete.Dynamic);
            // Reading SizeInBytes throws when no size was given.
            Assert.Throws<InvalidOperationException>(() => concrete.SizeInBytes);
            var text = new TextAttribute("Arial", 12, FontStyle.Bold);
            Assert.Equal(12f, text.FontSize);
            // A text attribute without a colour defaults to white.
            Assert.Equal(C4b.White, text.Color);
        }
    }
}
