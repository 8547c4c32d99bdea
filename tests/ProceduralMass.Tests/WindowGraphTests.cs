/*
 * Window tests for the shape graph, the graph generator, the shape tree and the statistics tools.
 * They also hold helpers shared with the generation tests. Squares builds a row of touching
 * squares through the window's own buttons, Dir gives each test an emptied temporary folder, and
 * Pixel reads the canvas colour under a point given in model coordinates. Each test checks both
 * the objects the window holds and what a save followed by a load gives back.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using ProceduralMass.Mass;
using ProceduralMass.Mass.Shape;
using ProceduralMass.Statistics;
using ProceduralMass.UI;
using ProceduralMass.Variation;
using Xunit;

namespace ProceduralMass.Tests
{
    public class WindowGraphTests
    {
        /// <summary>
        /// A new building of 2 x 2 squares added through the window and edited as in the property
        /// grid: square i spans [2i - 1, 2i + 1], so each touches the next.
        /// </summary>
        internal static MassBuilding Squares(WindowDriver w, int count)
        {
            // tsbNew starts a fresh building before the rectangles are added, so only the new
            // squares are laid out.
            w.Click("tsbNew");
            for (int i = 0; i < count; i++)
            {
                w.Click("tsmiAddRectangle");
            }
            var building = w.Get<MassBuilding>("building");
            foreach (MassRectangle r in building.Shapes)
            {
                // X is taken from each shape's ID, so the layout relies on the new shapes having
                // IDs 0, 1, 2 and so on. Square 1 then sits at X 2, with sides at 1 and 3,
                // touching square 0.
                r.X = 2 * r.ID;
                r.Size1 = r.Size2 = 2;
            }
            return building;
        }

        internal static string Dir(string name)
        {
            string dir = Path.Combine(Path.GetTempPath(), name);
            // Any leftover folder is deleted with its contents, so files from an earlier run
            // cannot satisfy a test's checks.
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
            Directory.CreateDirectory(dir);
            return dir;
        }

        internal static Color Pixel(PaintCanvas canvas, PointF at)
        {
            // The whole canvas is drawn to a bitmap, and the model point is mapped through the
            // canvas's PointToScreen and rounded to the nearest pixel. A point that maps outside
            // the bitmap makes GetPixel throw.
            using (var bmp = new Bitmap(canvas.Width, canvas.Height))
            {
                canvas.DrawToBitmap(bmp, new Rectangle(0, 0, canvas.Width, canvas.Height));
                Point p = Point.Round(canvas.PointToScreen(at));
                return bmp.GetPixel(p.X, p.Y);
            }
        }

        [Fact]
        public void ShapeGraphIsDrawnByLevelDraggedReportedSavedAndLoaded()
        {
            string file = Path.Combine(Dir("pm_wgraph"), "graph.xml");
            using (var w = new WindowDriver())
            {
                var building = Squares(w, 3);
                w.Click("tsmiAddRectangle");
                var top = (MassRectangle)building.Shapes[3];   // on top of square 0
                top.Size1 = top.Size2 = 1;
                top.Z = 1;
                w.Click("tsbGenerateGraph");
                w.ShowPage("sw1", "Graph");
                var canvas = w.Get<PaintCanvas>("pcGraph");
                var level = w.Get<ToolStripComboBox>("tscbLevel");

                // Halfway between squares 0 and 1: their Neighbor edge is drawn from level 1 on.
                level.SelectedItem = "0";
                // At level 0 the midpoint (1, 0) still shows the background; at level 1 the edge
                // is drawn across it.
                Assert.Equal(canvas.BackColor.ToArgb(), Pixel(canvas, new PointF(1, 0)).ToArgb());
                level.SelectedItem = "1";
                Assert.NotEqual(canvas.BackColor.ToArgb(), Pixel(canvas, new PointF(1, 0)).ToArgb());

                var graph = w.Get<ShapeGraph>("graph");
                // Pressing at (2, 0) grabs square 1's vertex, and releasing at (2.5, 1) must leave
                // that vertex there.
                WindowDriver.Mouse(canvas, "Down", Point.Round(canvas.PointToScreen(new PointF(2, 0))));
                WindowDriver.Mouse(canvas, "Move", Point.Round(canvas.PointToScreen(new PointF(2.5f, 1))));
                WindowDriver.Mouse(canvas, "Up", Point.Round(canvas.PointToScreen(new PointF(2.5f, 1))));
                Assert.Equal(new PointF(2.5f, 1), graph.Vertices.First(v => v.Value.ID == 1).Value.Position);

                w.Click("tsbConnectivity");
                // The raised square 3 forms its own group, apart from the three touching squares.
                Assert.Equal("0 1 2 ;\n3 ;\n", w.Messages.Last());

                w.Click("tsbSaveGraph", file);
                w.Click("tsbLoadGraph", file);
                // With no shape tree the graph is read on its own, its vertices bound to no shape.
                var loaded = w.Get<ShapeGraph>("graph");
                Assert.NotSame(graph, loaded);
                Assert.Equal(new PointF(2.5f, 1), loaded.Vertices.First(v => v.Value.ID == 1).Value.Position);
                Assert.Equal(3, loaded.Edges.Count);
                // Loading without a tree leaves every vertex unbound, although the positions and
                // the three edges survive.
                Assert.All(loaded.Vertices, v => Assert.Null(v.Value.Shape));
            }
        }

        [Fact]
        public void GeneratorSplitsItsGraphWhichSavesAndLoads()
        {
            string file = Path.Combine(Dir("pm_wgen"), "generated.xml");
            using (var w = new WindowDriver())
            {
                // A seed under which the first split leaves a vertex to split again.
                typeof(GraphGenerator).GetField("rand", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                    .SetValue(w.Get<GraphGenerator>("gg"), new System.Random(1));
                w.Click("tsbInitGraph");
                var root = w.Get<ShapeGraph>("graph");
                Assert.False(root.Vertices.Single().Value.IsTerminal);
                w.Click("tsbSplitGraph");
                w.Click("tsbSplitGraph");
                var graph = w.Get<ShapeGraph>("graph");
                // Each split makes a new graph whose parent is the previous one, so two splits put
                // the root two levels up.
                Assert.Same(root, graph.ParentGraph.ParentGraph);
                // The middle graph has exactly as many vertices as the root vertex has child
                // vertices.
                Assert.Equal(root.Vertices.Single().Value.ChildVertices.Count, graph.ParentGraph.Vertices.Count);

                w.Click("tsbSaveGraph", file);
                w.Click("tsbLoadGraph", file);
                var loaded = w.Get<ShapeGraph>("graph");
                // The load must keep the vertex IDs in order, the edge count and the parent chain
                // back to the single-vertex root.
                Assert.Equal(graph.Vertices.Select(v => v.Value.ID).ToArray(), loaded.Vertices.Select(v => v.Value.ID).ToArray());
                Assert.Equal(graph.Edges.Count, loaded.Edges.Count);
                Assert.Single(loaded.ParentGraph.ParentGraph.Vertices);
            }
        }

        [Fact]
        public void ShapeTreeIsBrowsedGroupedSavedAndShowsItsHierarchyGraph()
        {
            string dir = Dir("pm_wtree");
            using (var w = new WindowDriver())
            {
                var building = Squares(w, 3);
                w.Click("tsbGenerateGraph");
                w.Click("tsbGenerateTree");
                // Tab 1 holds the tree view that the node clicks below work on.
                w.Get<TabControl>("tcShapeList").SelectedIndex = 1;
                var view = w.Get<TreeView>("tvShapeTree");
                var selected = w.Get<List<MassShape>>("selectedShapes");

                // A click, then a Control click, selects the first two squares in order.
                WindowDriver.ClickNode(view.Nodes[0].Nodes[0]);
                WindowDriver.ClickNode(view.Nodes[0].Nodes[1], Keys.Control);
                Assert.Equal(building.Shapes.Take(2).ToArray(), selected.ToArray());
                // Grouping leaves the root with two children: the new group and square 2.
                w.Click("tsbGroup");
                var tree = w.Get<ShapeTree>("tree");
                Assert.Equal(2, tree.RootNode.Count);
                // The tree is saved before the ungroup below, so reopening it can restore the
                // grouping.
                w.Click("tsbSaveTree", Path.Combine(dir, "tree.xml"));

                w.Click("tsbGenerateHierarchyGraph");
                // The levels run from coarse to fine: the root alone, then the group and square 2,
                // then the three squares.
                Assert.Equal(new[] { 1, 2, 3 }, tree.Graphs.Select(g => g.Vertices.Count).ToArray());
                w.ShowPage("sw1", "Hierarchy Graph");
                var canvas = w.Get<PaintCanvas>("pcHierarchyGraph");
                // A leaf shows the finest level, with square 0's vertex; the root shows the level
                // below it, where the group vertex stands for squares 0 and 1.
                int back = canvas.BackColor.ToArgb();
                // With the group node first, the root's second child is square 2.
                WindowDriver.ClickNode(view.Nodes[0].Nodes[1]);
                Assert.Equal(new[] { building.Shapes[2] }, selected.ToArray());
                Assert.NotEqual(back, Pixel(canvas, new PointF(0, 0)).ToArgb());
                WindowDriver.ClickNode(view.Nodes[0]);
                Assert.Equal(building.Shapes.ToArray(), selected.ToArray());
                Assert.Equal(back, Pixel(canvas, new PointF(0, 0)).ToArgb());
                // Graphs[1] is the middle level, whose only non-terminal vertex is the group.
                Assert.NotEqual(back, Pixel(canvas, tree.Graphs[1].Vertices.First(v => !v.Value.IsTerminal).Value.Position).ToArgb());

                // The hierarchy saved from the last level loads back into the tree's levels.
                w.Click("tsbSaveGraph", Path.Combine(dir, "hierarchy.xml"));
                w.Click("tsbLoadGraph", Path.Combine(dir, "hierarchy.xml"));
                Assert.Equal(new[] { 1, 2, 3 }, tree.Graphs.Select(g => g.Vertices.Count).ToArray());
                // With a tree present, the loaded vertices are bound to the tree's own shape
                // objects again.
                Assert.Same(building.Shapes[2], tree.Graph.Vertices.First(v => v.Value.ID == 2).Value.Shape);

                WindowDriver.ClickNode(view.Nodes[0].Nodes[0]);
                w.Click("tsbUngroup");
                Assert.Equal(3, tree.RootNode.Count);
                // Reopening the saved tree restores its two root children and rebuilds the tree
                // view's nodes.
                w.Click("tsbOpenTree", Path.Combine(dir, "tree.xml"));
                Assert.Equal(2, w.Get<ShapeTree>("tree").RootNode.Count);
                Assert.Equal(2, view.Nodes[0].Nodes.Count);
            }
        }

        [Fact]
        public void StatisticsOfTheBuildingAndOfAFolderOfBuildings()
        {
            string dir = Dir("pm_wstat"), folder = Dir("pm_wstat_batch");
            using (var w = new WindowDriver())
            {
                var building = Squares(w, 3);
                // The expected statistics are computed directly from a fresh graph of the
                // building, before any button is clicked.
                string stat = GraphStatistics.CalStat(new ShapeGraph(building)).ToString();
                w.Click("tsbSave", Path.Combine(folder, "three.xml"));
                w.Click("btnStatEtc", Path.Combine(dir, "stat.xml"));
                Assert.Equal(stat, File.ReadAllText(Path.Combine(dir, "stat_Stat.txt")));
                Assert.Equal(stat, w.Messages.Last());
                using (var snap = new Bitmap(Path.Combine(dir, "stat_Snap.png")))
                {
                    Assert.Equal(w.Get<PaintCanvas>("pcMass").Size, snap.Size);
                    // The middle column crosses the bottom and top sides of square 0.
                    Assert.Contains(Enumerable.Range(0, snap.Height), y => snap.GetPixel(snap.Width / 2, y).ToArgb() == building.Shapes[0].Color.ToArgb());
                }
                var doc = new XmlDocument();
                doc.Load(Path.Combine(dir, "stat.xml"));
                // The stat file also stores the building, which loads back with its three squares.
                Assert.Equal(3, MassBuilding.Load(doc.DocumentElement, Path.Combine(dir, "stat.xml")).Shapes.Count);

                Squares(w, 1);
                w.Click("tsbSave", Path.Combine(folder, "one.xml"));
                w.Get<FolderBrowserDialog>("fbdOutput").SelectedPath = folder;
                // The batch run takes its folder from the fbdOutput dialog's selected path. It
                // writes a _Stat.txt file next to each building file, so three.xml must give the
                // same text as before and one.xml one vertex with no edges.
                w.Click("tsbBatchStat");
                Assert.Equal(stat, File.ReadAllText(Path.Combine(folder, "three_Stat.txt")));
                Assert.StartsWith("VertexNum:\t1\r\nEdgeNum:\t0", File.ReadAllText(Path.Combine(folder, "one_Stat.txt")));
            }
        }
    }
}
