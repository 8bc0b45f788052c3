/*
 * Checks the math types: products and inverses of transformations, the right-handedness of cross
 * products and rotations, a source value that forwards its sets to a connected target, and
 * ToString/Parse round-trips of vectors, colours, a matrix and a fraction. Helpers build a
 * translation whose backward matrix is the translation by the negated vector, and compare vectors
 * within 1e-9.
 */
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
            // Compares by the length of the difference, so all three components must be close
            // together.
            Assert.True((expected - actual).Length < 1e-9, "expected " + expected + ", got " + actual);
        }

        static Trafo3d Translation(V3d t)
        {
            Func<V3d, M44d> m = v => new M44d(new V4d(1, 0, 0, 0), new V4d(0, 1, 0, 0), new V4d(0, 0, 1, 0), new V4d(v.X, v.Y, v.Z, 1));
            // The backward matrix is the translation by -t, so Backward undoes Forward exactly.
            return new Trafo3d(m(t), m(-t));
        }

        [Fact]
        public void TrafoProductAppliesLeftThenRightAndInverts()
        {
            var a = Translation(new V3d(1, 0, 0));
            var b = new Trafo3d(M44d.Rotation(V3d.ZAxis, Constant.PiHalf), M44d.Rotation(V3d.ZAxis, -Constant.PiHalf));
            var p = new V3d(1, 0, 2);

            // Worked example: translating p = (1,0,2) gives (2,0,2), and a quarter turn about z
            // then gives (0,2,2). The other order first gives (0,1,2) and then (1,1,2).
            Near(new V3d(0, 2, 2), (a * b).Forward.TransformPos(p));   // translate, then rotate
            Near(new V3d(1, 1, 2), (b * a).Forward.TransformPos(p));   // rotate, then translate
            // Backward of a product undoes Forward of the same product, and a product with its
            // Inverse is the identity.
            Near(p, (a * b).Backward.TransformPos((a * b).Forward.TransformPos(p)));
            Near(p, ((a * b) * (a * b).Inverse).Forward.TransformPos(p));
        }

        [Fact]
        public void RotationsAndCrossAreRightHanded()
        {
            Assert.Equal(V3d.ZAxis, V3d.XAxis.Cross(V3d.YAxis));
            Assert.Equal(V3d.XAxis, V3d.Cross(V3d.YAxis, V3d.ZAxis));

            // The axis length does not matter: (0,0,5) rotates like the unit z axis.
            var rz = new Rot3d(new V3d(0, 0, 5), Constant.PiHalf);   // non-unit axis
            var rx = new Rot3d(new V3d(-3, 0, 0), Constant.PiHalf);
            Near(V3d.YAxis, rz.TransformDir(V3d.XAxis));
            // A quarter turn about -x takes +y to -z.
            Near(-V3d.ZAxis, rx.TransformDir(V3d.YAxis));
            // Unlike the Trafo3d product above, rx * rz applies rz first and then rx; the cast to
            // M33d keeps that order.
            Near(rx.TransformDir(rz.TransformDir(V3d.XAxis)), (rx * rz).TransformDir(V3d.XAxis));
            Near((rx * rz).TransformDir(V3d.YAxis), M33d.Transform((M33d)rx * (M33d)rz, V3d.YAxis));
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
            // After Disconnect the target keeps the last value forwarded to it, 2.
            Assert.Equal(2, target.Val);
        }

        [Fact]
        public void ParseReadsWhatToStringWrites()
        {
            var v2i = new V2i(-3, 7);
            // Values such as -1e-20 and 1/3 round-trip only if ToString writes them with full
            // precision.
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
            // Under the de-DE culture the comma is the decimal separator, so the components are
            // separated by semicolons.
            Assert.Equal(0.25f, C3f.Parse("0,25; 1; 0", new CultureInfo("de-DE")).R);
        }
    }
}
