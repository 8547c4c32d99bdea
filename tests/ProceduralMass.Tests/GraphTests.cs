using System.Drawing;
using System.Linq;
using System.Xml;
using ProceduralMass.Constraint;
using ProceduralMass.Editor;
using ProceduralMass.Mass;
using ProceduralMass.Mass.AbstractShape;
using ProceduralMass.Mass.Shape;
using ProceduralMass.Relation;
using ProceduralMass.Statistics;
using ProceduralMass.UI;
using ProceduralMass.Variation;
using Xunit;

namespace ProceduralMass.Tests
{
    public class GraphTests
    {
        // 2 x 2 squares side by side along X: square i spans [2i - 1, 2i + 1], so each touches the next.
        private static MassBuilding Row(int count)
        {
            var building = new MassBuilding();
            for (int i = 0; i < count; i++)
            {
                building.AddShape(new MassRectangle { ID = i, Size1 = 2, Size2 = 2, X = 2 * i });
            }
            return building;
        }

        private static string Describe(ShapeGraph g)
        {
            return string.Join(" ", g.Vertices.Select(v => v.Value.ID + ":" + (v.Value.Shape == null ? -1 : v.Value.Shape.ID)))
                + " | " + string.Join(" ", g.Edges.Select(e => e.Vertex1.Value.ID + "-" + e.Vertex2.Value.ID + e.Value.EdgeType
                    + (e.Value.Site1 == null ? "" : e.Value.Site1.Index + "/" + e.Value.Site2.Index)));
        }

        [Fact]
        public void BuildingGraphConnectsTouchingShapesAndSavesAndLoads()
        {
            var building = Row(3);
            building.AddShape(new MassRectangle { ID = 3, Size1 = 1, Size2 = 1, Z = 1 });   // on top of square 0
            var graph = new ShapeGraph(building);

            Assert.Equal(4, graph.Vertices.Count);
            Assert.Equal(new[] { "0-1Neighbor", "0-3OnTop", "1-2Neighbor" },
                graph.Edges.Select(e => e.Vertex1.Value.ID + "-" + e.Vertex2.Value.ID + e.Value.EdgeType).OrderBy(s => s));
            // Equal squares: the touching sides cover each other, so every end lies on the other side.
            var n = Assert.IsType<MassNeighborRelation>(graph.Edges.First().Value.Relation);
            Assert.True(n.Shape1StartInside && n.Shape1EndInside && n.Shape2StartInside && n.Shape2EndInside);

            graph.AnalysisConnectivity(2);
            graph.AnalysisConnectivity(1);
            Assert.Equal(new[] { 0, 1, 2, 3 }, graph.Connectivities[2].Single().Select(v => v.Value.Shape.ID).OrderBy(id => id));
            Assert.Equal(new[] { 3, 1 }, graph.Connectivities[1].Select(g => g.Count));

            var stat = GraphStatistics.CalStat(graph);
            Assert.Equal(new[] { 4, 3, 2, 1, 16 }, new[] { stat.VertexNum, stat.EdgeNum, stat.NeighborEdgeNum, stat.OnTopEdgeNum, stat.SideSiteNum });

            var doc = new XmlDocument();
            doc.AppendChild(graph.SaveHierarchy(doc));
            var loaded = ShapeGraph.LoadHierarchy(doc.DocumentElement, building).Single();
            Assert.Equal(Describe(graph), Describe(loaded));
            Assert.Same(building.Shapes[1], loaded.Vertices.First(v => v.Value.ID == 1).Value.Shape);

            // A side site taken out before the last, or put back at the front, leaves each site
            // numbered by its slot, and the vertex saves and loads with the sites it has.
            var sites = graph.Vertices.First(v => v.Value.ID == 3).Value.Sites;
            Assert.True(sites.Remove(1));
            Assert.Equal(new[] { 0, 1, 2 }, sites.Select(site => site.Index));
            doc = new XmlDocument();
            doc.AppendChild(graph.SaveHierarchy(doc));
            loaded = ShapeGraph.LoadHierarchy(doc.DocumentElement, building).Single();
            Assert.Equal(3, loaded.Vertices.First(v => v.Value.ID == 3).Value.Sites.Count);
            sites.Insert(0);
            Assert.Equal(new[] { 0, 1, 2, 3 }, sites.Select(site => site.Index));
        }

        [Fact]
        public void ShapeTreeLevelsSaveAndLoadAsAHierarchy()
        {
            var building = Row(3);
            var tree = new ShapeTree(building);
            tree.Initialize();
            Assert.True(tree.Group(new[] { tree.FindNode(building.Shapes[0]), tree.FindNode(building.Shapes[1]) }.ToList()));
            tree.ApplyGraph(new ShapeGraph(building));
            Assert.Equal(new[] { 1, 2, 3 }, tree.Graphs.Select(g => g.Vertices.Count));

            var doc = new XmlDocument();
            doc.AppendChild(tree.Graph.SaveHierarchy(doc));
            var loaded = ShapeGraph.LoadHierarchy(doc.DocumentElement, building);

            Assert.Equal(tree.Graphs.Select(Describe), loaded.Select(Describe));
            Assert.Same(loaded[1], loaded[2].ParentGraph);
            // The group vertex of the middle level holds squares 0 and 1 of the finest level, and its
            // edge to square 2 stands for the finest edge 1-2.
            var group = loaded[1].Vertices.First(v => !v.Value.IsTerminal);
            Assert.Equal(loaded[2].Vertices.Take(2).Select(v => v.Value), group.Value.ChildVertices);
            Assert.Same(loaded[2].Edges.Last().Value, group.IncidentEdges.Single().Value.ChildEdges.Single());

            // A building without shapes gives a tree without nodes.
            var empty = new ShapeTree(new MassBuilding());
            empty.Initialize();
            Assert.Empty(empty.RootNode);
        }

        [Fact]
        public void GraphGeneratorSplitsLevelByLevel()
        {
            var gg = new GraphGenerator();
            var root = gg.InitGraph();
            var level = gg.SplitGraph(root);
            var top = root.Vertices.Single().Value;

            Assert.Same(root, level.ParentGraph);
            Assert.Equal(top.ChildVertices, level.Vertices.Select(v => v.Value));
            int count = level.Vertices.Count;
            Assert.Equal(top.SubGraphType == ShapeSubGraphType.Loop ? count : count - 1, level.Edges.Count);

            var next = gg.SplitGraph(level);
            foreach (var g in new[] { level, next }.Where(g => g != null))
            {
                Assert.Equal(g.Vertices.Count, g.Vertices.Select(v => v.Value.ID).Distinct().Count());
                // Each vertex lists exactly its incident edges in its edge order.
                Assert.All(g.Vertices, v => Assert.True(v.Value.EdgeOrder.Count == v.IncidentEdges.Count
                    && v.IncidentEdges.All(e => v.Value.EdgeOrder.Contains(e.Value))));
            }
        }

        [Fact]
        public void GraphCanvasDrawsEdgesOfTheLevelAndDragsVertices()
        {
            var graph = new ShapeGraph(Row(3));
            var canvas = new PaintCanvas { Size = new Size(240, 100), Zoom = 40, Center = new PointF(2, 0) };
            int level = 0;
            canvas.Render += (s, e) => graph.Render2D(e.Graphics, level);
            var mid = Point.Round(canvas.PointToScreen(new PointF(1, 0)));   // halfway between vertices 0 and 1
            using (var bmp = new Bitmap(240, 100))
            {
                canvas.DrawToBitmap(bmp, new Rectangle(0, 0, 240, 100));
                Assert.Equal(canvas.BackColor.ToArgb(), bmp.GetPixel(mid.X, mid.Y).ToArgb());
                level = 1;
                canvas.DrawToBitmap(bmp, new Rectangle(0, 0, 240, 100));
                Assert.NotEqual(canvas.BackColor.ToArgb(), bmp.GetPixel(mid.X, mid.Y).ToArgb());
            }

            var editor = new CanvasGraphEditor { Graph = graph, Canvas = canvas };
            editor.MouseDown(new PointF(2, 0));
            editor.MouseMove(new PointF(2.5f, 1));
            editor.MouseUp();
            Assert.Equal(new PointF(2.5f, 1), graph.Vertices.First(v => v.Value.ID == 1).Value.Position);
        }

        // Whether the constraint's equations hold at the shapes' present values: a variable such as
        // "Xa1" is X of VectorA of the parallelogram with ID 1.
        private static bool HoldsNow(VariableConstraint c, params MassShape[] shapes)
        {
            var values = c.GetVars().Select(name =>
            {
                var ap = (MassAbstractParallelogram)shapes.First(s => s.ID == int.Parse(name.Substring(2))).AbstractShape;
                PointF v = name[1] == 'v' ? (PointF)ap.BasePoint : name[1] == 'a' ? (PointF)ap.VectorA : (PointF)ap.VectorB;
                return (double)(name[0] == 'X' ? v.X : v.Y);
            }).ToArray();
            return c.GenerateConstraints().All(qc => qc.Verify(values));
        }

        [Fact]
        public void ConstraintCollectionProposesNewConstraintsAndSavesThem()
        {
            var building = Row(1);
            var a = building.Shapes[0];
            var b = new MassRectangle { ID = 1, Size1 = 2, Size2 = 1, X = 5, Y = -0.5f };
            building.AddShape(b);
            var cc = new ConstraintCollection();
            cc.VariableConstraints.Add(new ParallelConstraint { Shape1 = a, Shape2 = b, Line1Index = 0, Line2Index = 0 });

            var found = cc.FindNewVariableConstraint(a, b);
            var parallel = found.OfType<ParallelConstraint>().Select(p => p.Line1Index + "-" + p.Line2Index);
            // Lines 0 and 2 of each rectangle run along X, lines 1 and 3 along Y; 0-0 is already set.
            Assert.Equal(new[] { "0-2", "1-1", "1-3", "2-0", "2-2", "3-1", "3-3" }, parallel.OrderBy(s => s));
            Assert.DoesNotContain(found, c => c.IsSame(cc.VariableConstraints[0]));
            Assert.All(found, c => Assert.True(HoldsNow(c, a, b), c.GetType().Name));
            // The bottom sides of both lie on y = -1, so they are aligned.
            Assert.Contains(found, c => c is AlignmentConstraint al && al.Element1Type == ElementType.Line && al.Element2Type == ElementType.Line);
            b.Rotation = 0.3f;
            Assert.Empty(cc.FindNewVariableConstraint(a, b).OfType<ParallelConstraint>());

            // Squares at x = 0 and x = 4 mirror each other across the midline of a square at x = 2.
            var m = Row(3).Shapes.ToArray();
            var mirrored = cc.FindNewVariableConstraint(m[0], m[2], m[1]);
            Assert.Contains(mirrored, c => c is SymmetryConstraint s && s.Element12Type == ElementType.ShapeCenterPoint && s.MoveLine0ToCenter);
            Assert.All(mirrored, c => Assert.True(HoldsNow(c, m)));
            // Square 0 mirrors onto square 1 across the left side of square 1, its last line.
            var acrossLast = cc.FindNewVariableConstraint(m[0], m[1], m[1]);
            Assert.Contains(acrossLast, c => c is SymmetryConstraint s && s.Line0Index == 3 && !s.MoveLine0ToCenter);
            Assert.All(acrossLast, c => Assert.True(HoldsNow(c, m)));

            cc.VariableConstraints.Add(found.OfType<SameSizeConstraint>().First());
            var doc = new XmlDocument();
            doc.AppendChild(cc.Save(doc));
            var loaded = ConstraintCollection.Load(doc.DocumentElement, building);
            Assert.Equal(2, loaded.VariableConstraints.Count);
            Assert.True(cc.VariableConstraints.Zip(loaded.VariableConstraints, (x, y) => x.IsSame(y)).All(same => same));
            // Rules on a shape the building no longer has are left out.
            building.RemoveShape(b);
            Assert.Empty(ConstraintCollection.Load(doc.DocumentElement, building).VariableConstraints);
        }
    }
}
