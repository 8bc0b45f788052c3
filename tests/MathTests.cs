using System;
using System.Globalization;
using System.Linq;
using Jallador.Math;
using Xunit;

namespace Jallador.Tests
{
    public class MathTests
    {
        static void Near(V3d expected, V3d actual)
        {
            Assert.True((expected - actual).Length < 1e-9, "expected " + expected + ", got " + actual);
        }

        static Trafo3d Translation(V3d t)
        {
            Func<V3d, M44d> m = v => new M44d(new V4d(1, 0, 0, 0), new V4d(0, 1, 0, 0), new V4d(0, 0, 1, 0), new V4d(v.X, v.Y, v.Z, 1));
            return new Trafo3d(m(t), m(-t));
        }

        [Fact]
        public void TrafoProductAppliesLeftThenRightAndInverts()
        {
            var a = Translation(new V3d(1, 0, 0));
            var b = new Trafo3d(M44d.Rotation(V3d.ZAxis, Constant.PiHalf), M44d.Rotation(V3d.ZAxis, -Constant.PiHalf));
            var p = new V3d(1, 0, 2);

            Near(new V3d(0, 2, 2), (a * b).Forward.TransformPos(p));   // translate, then rotate
            Near(new V3d(1, 1, 2), (b * a).Forward.TransformPos(p));   // rotate, then translate
            Near(p, (a * b).Backward.TransformPos((a * b).Forward.TransformPos(p)));
            Near(p, ((a * b) * (a * b).Inverse).Forward.TransformPos(p));
        }

        [Fact]
        public void ViewTrafoIsLeftHandedWithZInFront()
        {
            V3d location = new V3d(1, 2, 3), forward = new V3d(0, 1, 0), sky = V3d.ZAxis;
            var right = V3d.Cross(forward, sky).Normalized;     // as ControllableViewTrafo computes them
            var up = V3d.Cross(right, forward).Normalized;
            var view = Trafo3d.ViewTrafo(location, right, up, forward);

            Near(new V3d(0, 0, 5), view.Forward.TransformPos(location + forward * 5));
            Near(new V3d(1, 0, 0), view.Forward.TransformPos(location + right));
            Near(new V3d(0, 1, 0), view.Forward.TransformPos(location + sky));
            Near(right, view.Backward.C0.XYZ);
            Near(up, view.Backward.C1.XYZ);
            Near(forward, view.Backward.C2.XYZ);
            Near(location, view.Backward.C3.XYZ);
            Assert.Equal(1.0, view.Backward.C3.W);
            Near(location + up, (view * view.Inverse).Forward.TransformPos(location + up));
        }

        [Fact]
        public void RotationsAndCrossAreRightHanded()
        {
            Assert.Equal(V3d.ZAxis, V3d.XAxis.Cross(V3d.YAxis));
            Assert.Equal(V3d.XAxis, V3d.Cross(V3d.YAxis, V3d.ZAxis));

            var rz = new Rot3d(new V3d(0, 0, 5), Constant.PiHalf);   // non-unit axis
            var rx = new Rot3d(new V3d(-3, 0, 0), Constant.PiHalf);
            Near(V3d.YAxis, rz.TransformDir(V3d.XAxis));
            Near(-V3d.ZAxis, rx.TransformDir(V3d.YAxis));
            Near(rx.TransformDir(rz.TransformDir(V3d.XAxis)), (rx * rz).TransformDir(V3d.XAxis));
            Near((rx * rz).TransformDir(V3d.YAxis), M33d.Transform((M33d)rx * (M33d)rz, V3d.YAxis));
        }

        [Fact]
        public void ValueHandlersCanEditCancelAndOverride()
        {
            var v = new Value<V3d>(V3d.ZAxis);
            int afterSets = 0;
            v.BeforeSet += (s, e) =>
            {
                e.Value.Normalize();            // a field: edited in place
                e.Override = true;
                if (e.Value == V3d.XAxis) e.Cancel = true;
            };
            v.AfterSet += (s, e) => afterSets++;

            v.Val = new V3d(0, 4, 0);
            Assert.Equal(V3d.YAxis, v.Val);
            v.Val = new V3d(7, 0, 0);           // cancelled: neither stored nor reported
            Assert.Equal(V3d.YAxis, v.Val);
            v.Val = V3d.YAxis;                   // equal values are not suppressed
            Assert.Equal(2, afterSets);

            v.BeforeGet += (s, e) => { e.Override = true; e.Value = e.Value * 2; };
            Assert.Equal(new V3d(0, 2, 0), v.Val);
            var g = new GetValue<double>();
            g.BeforeGet += (s, e) => { e.Override = true; e.Value = 42; };
            Assert.Equal(42, g.Val);
        }

        [Fact]
        public void ConnectedValueFollowsItsSourceUntilDisconnected()
        {
            var source = new Value<double>(1);
            var target = new Value<double>(5);
            double seen = 0;
            source.AfterSet += (s, e) => seen = target.Val;

            source.Connect(target);
            Assert.Equal(5, target.Val);        // nothing copied on Connect
            source.Val = 2;
            Assert.Equal(2, target.Val);
            Assert.Equal(2, seen);               // the target is set before the source's AfterSet
            source.Disconnect(target);
            source.Val = 3;
            Assert.Equal(2, target.Val);
        }

        [Fact]
        public void FastHullCullsBoxesOutsideOnePlane()
        {
            var axes = new[] { V3d.XAxis, V3d.YAxis, V3d.ZAxis };
            var planes = axes.SelectMany(n => new[] { new Plane3d(n, n), new Plane3d(-n, -n) }).ToArray();   // cube [-1, 1]³
            var hull = new FastHull3d(new Hull3d { Planes = planes });
            Func<V3d, V3d, V3d[]> corners = (min, max) => Enumerable.Range(0, 8).Select(i =>
                new V3d((i & 1) == 0 ? min.X : max.X, (i & 2) == 0 ? min.Y : max.Y, (i & 4) == 0 ? min.Z : max.Z)).ToArray();
            var inside = corners(new V3d(-0.5, -0.5, -0.5), new V3d(0.5, 0.5, 0.5));
            var overlapping = corners(new V3d(0.5, 0.5, 0.5), new V3d(3, 3, 3));
            var beyondX = corners(new V3d(2, -0.5, -0.5), new V3d(3, 0.5, 0.5));

            Assert.True(hull.IntersectsAxisAlignedBox(inside));
            Assert.True(hull.IntersectsAxisAlignedBox(overlapping));
            Assert.False(hull.IntersectsAxisAlignedBox(beyondX));

            var moved = hull.Transformed(Translation(new V3d(2.5, 0, 0)));   // now the cube [1.5, 3.5] x [-1, 1]²
            Assert.True(moved.IntersectsAxisAlignedBox(beyondX));
            Assert.False(moved.IntersectsAxisAlignedBox(inside));
        }

        [Fact]
        public void BoxesChangeInPlace()
        {
            var b = Box2i.FromMinAndSize(1, 2, 3, 4);
            b.Min.X = 0;
            b.SizeY = 10;
            Assert.Equal(new V2i(0, 2), b.Min);
            Assert.Equal(new V2i(4, 12), b.Max);
            Assert.Equal(4, b.SizeX);

            var box = Box3d.Invalid;
            box.ExtendBy(new V3d(1, 2, 3));
            box.ExtendBy(new V3d(-1, 0, 5));
            Assert.Equal(new V3d(0, 1, 4), box.Center);
        }

        [Fact]
        public void ParseReadsWhatToStringWrites()
        {
            var v2i = new V2i(-3, 7);
            var v2d = new V2d(0.1, -1e-20);
            var v3d = new V3d(1.0 / 3, 2, -0.5);
            var c4b = new C4b(1, 2, 3, 255);
            var m = new M33d(1, 2, 3, 4, 5, 6, 7, 8, 0.125);
            var f = new Fraction(-2, 3);

            Assert.Equal(v2i, V2i.Parse(v2i.ToString()));
            Assert.Equal(v2d, V2d.Parse(v2d.ToString()));
            Assert.Equal(v3d, V3d.Parse(v3d.ToString()));
            Assert.Equal(c4b, C4b.Parse(c4b.ToString()));
            Assert.Equal(m, M33d.Parse(m.ToString()));
            Assert.Equal(f, Fraction.Parse(f.ToString()));
            Assert.Equal(new C4f(0.5f, 1, 0, 1), C4f.Parse("[0.5, 1, 0, 1]", CultureInfo.InvariantCulture));
            Assert.Equal(0.25f, C3f.Parse("0,25; 1; 0", new CultureInfo("de-DE")).R);
        }
    }
}
