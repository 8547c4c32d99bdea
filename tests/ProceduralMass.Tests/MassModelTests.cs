/*
 * Unit tests for mass shapes, the building's XML save and load, polygon union and difference, and
 * the parallel constraint. Each test builds shapes by hand, and the expected numbers are worked
 * out from their sizes, positions and rotations. The geometry test creates one shape for each of
 * eight shape type values, then places and turns each one. It checks area and bounds against the
 * shape's own outline, using a shoelace sum. The save test round-trips a building through an
 * XmlDocument and compares each shape type's own fields. The constraint test reads the quadratic
 * form the rule generates and the per-property lock flags.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Xml;
using ProceduralMass.Constraint;
using ProceduralMass.Mass;
using ProceduralMass.Mass.Shape;
using ProceduralMass.Utility.Geometry;
using Xunit;

namespace ProceduralMass.Tests
{
    public class MassModelTests
    {
        /// <summary>
        /// Shoelace sum: the cross products of consecutive vertices, wrapping from the last back to
        /// the first, halved. The absolute value makes either winding give the same area. For the
        /// unit square (0,0),(1,0),(1,1),(0,1) the terms are 0+1+1+0 = 2, so the area is 1.
        /// </summary>
        private static float ShoelaceArea(MassPoint[] pts)
        {
            float a = 0;
            for (int i = 0; i < pts.Length; i++)
            {
                var p = pts[i];
                var q = pts[(i + 1) % pts.Length];
                a += p.X * q.Y - q.X * p.Y;
            }
            return Math.Abs(a) / 2;
        }

        [Fact]
        public void EveryShapeTypeGetsANewIdAndConsistentGeometry()
        {
            // Casts 0 through 7 to the shape type enum; Create must return a shape of each
            // requested type, in the same order.
            var types = Enumerable.Range(0, 8).Select(i => (MassShapeType)i).ToArray();
            var shapes = types.Select(MassShape.Create).ToArray();

            Assert.Equal(types, shapes.Select(s => s.ShapeType).ToArray());
            // Distinct IDs across the eight shapes show that Create gives a new ID on each call.
            Assert.Equal(shapes.Length, shapes.Select(s => s.ID).Distinct().Count());

            // Corner shapes are left out of these checks. The rest get the same non-uniform
            // scaling, position and rotation, so area and bounds must follow from the transformed
            // outline.
            foreach (var shape in shapes.Where(s => s.ShapeType != MassShapeType.Corner))
            {
                shape.Scaling = new SlimDX.Vector2(4, 2);
                shape.Height = 7;   // the extrusion must not enter the footprint area
                shape.X = 10;
                shape.Y = 20;
                shape.Rotation = (float)(Math.PI / 6);
                // The first point of each line, in order, traces the outline that the shoelace
                // area and the bounds are checked against.
                var pts = shape.GetLines().Select(l => l.Point1).ToArray();

                Assert.Equal(ShoelaceArea(pts), shape.Area, 3);
                Assert.Equal(pts.Min(p => p.X), shape.XMin, 3);
                Assert.Equal(pts.Max(p => p.Y), shape.YMax, 3);
            }

            // shapes[0] is the rectangle because type value 0 comes first, and the earlier assert
            // matched the types in order.
            var rect = (MassRectangle)shapes[0];
            // Local corner (-0.5, -0.5) of a 4 x 2 rectangle turned by 30 degrees about (10, 20).
            double cos = Math.Cos(Math.PI / 6), sin = Math.Sin(Math.PI / 6);
            // Scaled to 4 x 2, the corner becomes (-2, -1). Turned by 30 degrees it gives x =
            // -2cos + sin ≈ -1.232 and y = -2sin - cos ≈ -1.866, which are then offset by the
            // centre.
            Assert.Equal(10 - 2 * cos + 1 * sin, rect.GetAncherPoints()[0].X, 3);
            Assert.Equal(20 - 2 * sin - 1 * cos, rect.GetAncherPoints()[0].Y, 3);
            // The area stays 4 x 2 = 8, however the shape is placed or turned.
            Assert.Equal(8, rect.Area, 3);
        }

        [Fact]
        public void BuildingSavesAndLoadsItsShapes()
        {
            var building = new MassBuilding();
            // Each shape sets a different group of its own size fields, plus position, floors,
            // height, rotation or Z, so the round trip covers each type's own attributes.
            var rect = new MassRectangle { Size1 = 3, Size2 = 2, X = 1, Y = 2, Floors = 4, Height = 12 };
            var tri = new MassGeneralTriangle { Base = 4, Altitude = 3, X = -5 };
            tri.Foot = 1;
            var rhombus = new MassRhombus { Diagonal1 = 2, Diagonal2 = 5, Y = 6, Rotation = 0.5f, Z = 1 };
            building.AddShape(rect);
            building.AddShape(tri);
            building.AddShape(rhombus);

            var doc = new XmlDocument();
            doc.AppendChild(building.Save(doc, "/tmp/building.xml"));
            var loaded = MassBuilding.Load(doc.DocumentElement, "/tmp/building.xml");

            // Shapes must come back in the order they were added and as their original concrete
            // types. The rectangle's ID and colour were never set, so they are compared with the
            // source object's values.
            Assert.Equal(3, loaded.Shapes.Count);
            var r = Assert.IsType<MassRectangle>(loaded.Shapes[0]);
            Assert.Equal(new object[] { rect.ID, 3f, 2f, 1f, 2f, 4, 12f, rect.Color.ToArgb() },
                new object[] { r.ID, r.Size1, r.Size2, r.X, r.Y, r.Floors, r.Height, r.Color.ToArgb() });
            var t = Assert.IsType<MassGeneralTriangle>(loaded.Shapes[1]);
            Assert.Equal(new[] { 4f, 3f, 1f, -5f }, new[] { t.Base, t.Altitude, t.Foot, t.X });
            var h = Assert.IsType<MassRhombus>(loaded.Shapes[2]);
            Assert.Equal(new[] { 2f, 5f, 6f, 0.5f, 1f }, new[] { h.Diagonal1, h.Diagonal2, h.Y, h.Rotation, h.Z });

            var bad = new XmlDocument();
            // An element name that matches no shape type must make Load throw FormatException, not
            // skip the shape.
            bad.LoadXml("<MassBuilding><Shapes><Circle ID=\"0\"/></Shapes></MassBuilding>");
            Assert.Throws<FormatException>(() => MassBuilding.Load(bad.DocumentElement, "/tmp/building.xml"));
        }

        private static PointF[][] Outline(MassShape shape)
        {
            // Wraps a shape's anchor points as the single ring of a polygon, in the jagged layout
            // that BooleanShape takes. Below it is paired with a one-entry bool array holding
            // false.
            return new[] { shape.GetAncherPoints().Select(p => (PointF)p).ToArray() };
        }

        [Fact]
        public void UnionAndDifferenceOfOverlappingRectangles()
        {
            var a = new MassRectangle { Size1 = 4, Size2 = 2, X = 2, Y = 1 };     // [0,4] x [0,2]
            var b = new MassRectangle { Size1 = 2, Size2 = 4, X = 3, Y = 2 };     // [2,4] x [0,4]
            var one = Tuple.Create(Outline(a), new[] { false });
            var two = Tuple.Create(Outline(b), new[] { false });

            // The union adds 8 and 8 and removes the 2 x 2 overlap [2,4] x [0,2], giving 12. The
            // result is an L-shaped outline of six corners.
            var union = BooleanShape.UnionPolygon(one, two);
            Assert.Single(union.Item1);
            Assert.False(union.Item2[0]);
            Assert.Equal(12, Math.Abs(Area.CalArea(union.Item1[0])), 2);
            Assert.Equal(6, union.Item1[0].Length);

            // a minus b leaves [0,2] x [0,2], area 4, so no remaining point lies right of x = 2
            // beyond a small tolerance.
            var rest = BooleanShape.DifferencePolygon(one, two);
            Assert.Single(rest.Item1);
            Assert.Equal(4, Math.Abs(Area.CalArea(rest.Item1[0])), 2);
            Assert.True(rest.Item1[0].All(p => p.X <= 2.001f));
        }

        [Fact]
        public void ParallelConstraintRuleAndLocks()
        {
            var a = new MassRectangle { Size1 = 4, Size2 = 2 };
            var b = new MassRectangle { Size1 = 2, Size2 = 2, X = 5 };
            var pc = new ParallelConstraint { Shape1 = a, Shape2 = b, Line1Index = 0, Line2Index = 2 };

            var qc = pc.GenerateConstraints().Single();
            // Xl1*Yl2 - Xl2*Yl1 = 0: both cross terms, with opposite signs.
            var vars = pc.GetVars();
            // Scans the upper triangle of P, diagonal included. A cross product of two direction
            // vectors has no squared terms, so exactly two entries, equal and opposite, are
            // non-zero.
            var terms = (from i in Enumerable.Range(0, vars.Count) from j in Enumerable.Range(i, vars.Count - i)
                         where qc.P[i, j] != 0 select qc.P[i, j]).ToArray();
            Assert.True(qc.IsEquality);
            Assert.Equal(2, terms.Length);
            Assert.Equal(0, terms.Sum());

            // Locks are kept per property name. They start off, are switched by SetLocked, and are
            // carried into a Clone.
            Assert.False(a.GetLocked("Size1"));
            a.SetLocked("Size1", true);
            Assert.True(a.GetLocked("Size1"));
            Assert.True(((MassShape)a.Clone()).GetLocked("Size1"));
            a.SetLocked("Size1", false);
            Assert.False(a.GetLocked("Size1"));
        }
    }
}
