/*
 * Tests the main window's view jobs by driving it with WindowDriver and reading pixels back from
 * its top view. Fixtures are XML strings written into the instance's folder and opened or loaded
 * through toolbar clicks. Render draws the canvas into a bitmap, Along samples that bitmap along a
 * world segment mapped through the canvas' screen conversions, and Painted reports whether any
 * sample is not white. Most checks therefore ask whether something is drawn at a world place after
 * a button toggles it. Settings and view flags that are static, such as GridSize and
 * ShowAllBuildings, are set back before each test ends.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ProceduralMass.Common;
using ProceduralMass.Mass;
using ProceduralMass.UI;
using Xunit;

namespace ProceduralMass.Tests
{
    /// <summary>
    /// The view jobs of the main window: what the top view draws, the panes and their pages, and
    /// the images the window writes.
    /// </summary>
    public class WindowViewTests
    {
        /// <summary>
        /// Two unit squares overlapping by half: one spans X -0.5 to 0.5, the other 0 to 1, so
        /// their outline runs from -0.5 to 1.
        /// </summary>
        private const string TwoSquares = "<MassBuilding><Shapes>"
            + "<MassRectangle ID=\"0\" X=\"0\" Y=\"0\" Height=\"1\" Floors=\"1\" Color=\"-8388608\" Size1=\"1\" Size2=\"1\" Rotation=\"0\" />"
            + "<MassRectangle ID=\"1\" X=\"0.5\" Y=\"0\" Height=\"1\" Floors=\"1\" Color=\"-16744448\" Size1=\"1\" Size2=\"1\" Rotation=\"0\" />"
            + "</Shapes></MassBuilding>";

        // An L of two 3-storey wings at the top left, and a ring of four wings round a courtyard
        // at (3, -2).
        private const string Buildings = "<MassBuildings>"
            + "<MassBuilding><Shapes>"
            + "<MassRectangle ID=\"0\" X=\"-2\" Y=\"2\" Height=\"1\" Floors=\"3\" Color=\"-8388608\" Size1=\"2\" Size2=\"0.5\" Rotation=\"0\" />"
            + "<MassRectangle ID=\"1\" X=\"-2.75\" Y=\"1.25\" Height=\"1\" Floors=\"3\" Color=\"-8388608\" Size1=\"0.5\" Size2=\"1\" Rotation=\"0\" />"
            + "</Shapes></MassBuilding>"
            + "<MassBuilding><Shapes>"
            + "<MassRectangle ID=\"0\" X=\"3\" Y=\"-1.25\" Height=\"1\" Floors=\"1\" Color=\"-16776961\" Size1=\"2\" Size2=\"0.5\" Rotation=\"0\" />"
            + "<MassRectangle ID=\"1\" X=\"3\" Y=\"-2.75\" Height=\"1\" Floors=\"1\" Color=\"-16776961\" Size1=\"2\" Size2=\"0.5\" Rotation=\"0\" />"
            + "<MassRectangle ID=\"2\" X=\"2.25\" Y=\"-2\" Height=\"1\" Floors=\"1\" Color=\"-16776961\" Size1=\"0.5\" Size2=\"1\" Rotation=\"0\" />"
            + "<MassRectangle ID=\"3\" X=\"3.75\" Y=\"-2\" Height=\"1\" Floors=\"1\" Color=\"-16776961\" Size1=\"0.5\" Size2=\"1\" Rotation=\"0\" />"
            + "</Shapes></MassBuilding></MassBuildings>";

        /// <summary>
        /// A 3 x 3 square about the origin; only the first vertex is a street, and the test finds
        /// the street colour on the bottom edge from (-1.5, -1.5) to (1.5, -1.5).
        /// </summary>
        private const string Parcel = "<Parcels><Parcel>"
            + "<Vertex X=\"-1.5\" Y=\"-1.5\" IsStreet=\"true\" /><Vertex X=\"1.5\" Y=\"-1.5\" IsStreet=\"false\" />"
            + "<Vertex X=\"1.5\" Y=\"1.5\" IsStreet=\"false\" /><Vertex X=\"-1.5\" Y=\"1.5\" IsStreet=\"false\" />"
            + "</Parcel></Parcels>";

        // Each test keeps its files in a fresh folder of its own.
        private readonly string dir = WindowGraphTests.Dir("pm_view");

        /// <summary>
        /// Returns the full path, ready to hand to a click that opens or loads it.
        /// </summary>
        private string Write(string name, string text)
        {
            string file = Path.Combine(dir, name);
            File.WriteAllText(file, text);
            return file;
        }

        /// <summary>
        /// Draws the canvas at its current size; the caller owns and disposes the bitmap.
        /// </summary>
        private static Bitmap Render(WindowDriver w)
        {
            var canvas = w.Get<PaintCanvas>("pcMass");
            var bmp = new Bitmap(canvas.Width, canvas.Height);
            canvas.DrawToBitmap(bmp, new Rectangle(0, 0, bmp.Width, bmp.Height));
            return bmp;
        }

        /// <summary>
        /// The colours of the top view along a world segment, one sample per pixel.
        /// </summary>
        private static Color[] Along(WindowDriver w, float x0, float y0, float x1, float y1)
        {
            var canvas = w.Get<PaintCanvas>("pcMass");
            using (var bmp = Render(w))
            {
                // The sample count is the segment's screen length rounded up plus one, so samples
                // lie at most a pixel apart: 60.3 pixels gives 62 samples. A single point gives n
                // = 1, and Math.Max keeps the step from dividing by zero.
                int n = (int)Math.Ceiling(canvas.LengthToScreen((float)Math.Sqrt((x1 - x0) * (x1 - x0) + (y1 - y0) * (y1 - y0)))) + 1;
                return Enumerable.Range(0, n).Select(i => bmp.GetPixel(
                    (int)Math.Round(canvas.XToScreen(x0 + (x1 - x0) * i / Math.Max(1, n - 1))),
                    (int)Math.Round(canvas.YToScreen(y0 + (y1 - y0) * i / Math.Max(1, n - 1))))).ToArray();
            }
        }

        private static bool Painted(WindowDriver w, float x0, float y0, float x1, float y1)
        {
            // Compares ARGB values, since a colour read from a bitmap is not the named
            // Color.White.
            return Along(w, x0, y0, x1, y1).Any(c => c.ToArgb() != Color.White.ToArgb());
        }

        [Fact]
        public void TopViewDrawsShapesFillParcelsAllBuildingsAndCourtyards()
        {
            using (var w = new WindowDriver())
            {
                w.Click("tsbOpen", Write("pm_view_two.xml", TwoSquares));
                // Hides the grid, which a new window shows, so any non-white pixel belongs to a
                // shape.
                w.Click("tsbShowGrid");
                // Both squares are drawn; with Show All off only the selected one.
                Assert.True(Painted(w, 0.5f, -0.3f, 0.5f, 0.3f));
                // X = 1 is the right edge of the second square only.
                Assert.True(Painted(w, 1, -0.3f, 1, 0.3f));
                var tree = w.Get<TreeView>("tvShape");
                tree.SelectedNode = tree.Nodes[0];
                w.Click("tsbShowAll");
                // With the first node selected and Show All off, the second square's edge is no
                // longer drawn.
                Assert.False(Painted(w, 1, -0.3f, 1, 0.3f));
                w.Click("tsbShowAll");
                Assert.True(Painted(w, 1, -0.3f, 1, 0.3f));
                // Fill colours the inside of the squares.
                Assert.False(Painted(w, -0.3f, -0.3f, -0.3f, 0.3f));
                w.Click("tsbFill");
                Assert.True(Painted(w, -0.3f, -0.3f, -0.3f, 0.3f));
                w.Click("tsbFill");

                // Parcels: the street side in its colour, hidden with the parcel button.
                w.Click("tsbLoadParcel", Write("pm_view_parcel.xml", Parcel));
                // The sample crosses the bottom edge, the street side.
                Assert.Contains(Color.GreenYellow.ToArgb(), Along(w, 0, -1.45f, 0, -1.55f).Select(c => c.ToArgb()));
                w.Click("tsbShowParcel");
                Assert.False(Painted(w, 0, -1.45f, 0, -1.55f));

                // All buildings take the place of the current one, with their courtyards.
                w.Click("tsbLoadAllBuildings", Write("pm_view_all.xml", Buildings));
                Assert.True(w.Get<ToolStripButton>("tsbAllBuildings").Checked);
                // The current building's square is replaced by the set: the first wing of the L,
                // spanning Y 1.75 to 2.25, is crossed at its top edge.
                Assert.False(Painted(w, 1, -0.3f, 1, 0.3f));
                Assert.True(Painted(w, -1.2f, 2.1f, -1.2f, 2.4f));
                // This segment lies inside the ring's courtyard, X 2.5 to 3.5, so it is empty
                // until the courtyard job draws it.
                Assert.False(Painted(w, 2.6f, -2, 3.4f, -2));
                w.Click("tsbCourtyard");
                Assert.True(Painted(w, 2.6f, -2, 3.4f, -2));
                w.Click("tsbAllBuildings");
                Assert.False(VisualManager.ShowAllBuildings);
                // Turning all buildings off brings back the current building and hides the set.
                Assert.True(Painted(w, 1, -0.3f, 1, 0.3f));
                Assert.False(Painted(w, -1.2f, 2.1f, -1.2f, 2.4f));
            }
        }

        [Fact]
        public void GridIsShownHiddenAndSpacedByTheOptions()
        {
            using (var w = new WindowDriver())
            {
                w.Click("tsbNew");
                // Y 1.3 to 1.4 at X = 0.2 crosses no shape, so what is drawn there is a grid line.
                Assert.True(Painted(w, 0.2f, 1.3f, 0.2f, 1.4f));
                w.Click("tsbShowGrid");
                Assert.False(Painted(w, 0.2f, 1.3f, 0.2f, 1.4f));
                w.Click("tsbShowGrid");

                // The options dialog is answered by setting GridSize in its property grid and
                // pressing its accept button.
                w.OnDialog = f =>
                {
                    WindowDriver.EditProperty(f.Controls.OfType<PropertyGrid>().Single(), "GridSize", "0.5");
                    ((Button)f.AcceptButton).PerformClick();
                };
                try
                {
                    w.Click("tsbOptions");
                    Assert.Equal(0.5f, Settings.GridSize);
                    // At 0.5 spacing there is a line at X = 0.5 but none at 0.2.
                    Assert.False(Painted(w, 0.2f, 1.3f, 0.2f, 1.4f));
                    Assert.True(Painted(w, 0.5f, 1.3f, 0.5f, 1.4f));
                }
                finally
                {
                    // GridSize is static and outlives the window, so it is set back even when an
                    // assertion fails.
                    Settings.GridSize = 0.1f;
                }
            }
        }

        [Fact]
        public void ReferenceImageIsImportedResizedMovedShownAndUndone()
        {
            // A solid blue 200 x 100 image, so any sampled point on it reads exactly blue.
            string image = Path.Combine(dir, "pm_view_ref.png");
            using (var bmp = new Bitmap(200, 100))
            {
                using (var g = Graphics.FromImage(bmp))
                    g.Clear(Color.Blue);
                bmp.Save(image, ImageFormat.Png);
            }
            using (var w = new WindowDriver())
            {
                w.Click("tsbNew");
                w.Click("tsmiAddRectangle");
                w.Click("tsbEdit");
                w.Click("tsbImportRef", image);
                var building = w.Get<MassBuilding>("building");
                Assert.Equal(0.01f, building.BitmapZoom);
                // Centred on the view: 2 x 1 round (0, 0).
                Assert.Equal(-1, building.BitmapPosition.X, 2);
                Assert.Equal(-0.5, building.BitmapPosition.Y, 2);
                // (0.75, 0.25) lies inside the image, X -1 to 1 and Y -0.5 to 0.5.
                Assert.Equal(Color.Blue.ToArgb(), Along(w, 0.75f, 0.25f, 0.75f, 0.25f)[0].ToArgb());
                w.Click("tsbShowRef");
                Assert.NotEqual(Color.Blue.ToArgb(), Along(w, 0.75f, 0.25f, 0.75f, 0.25f)[0].ToArgb());
                w.Click("tsbShowRef");

                var canvas = w.Get<PaintCanvas>("pcMass");
                w.Click("tsbResizeRef");
                // The far corner scales about the near one, a drag inside moves the image.
                WindowDriver.Drag(canvas, 1, 0.5f, 2, 1);
                // The near corner stays at (-1, -0.5) while the far one goes from (1, 0.5) to (2,
                // 1): width 2 becomes 3, so the zoom is 0.01 x 3 / 2 = 0.015.
                Assert.Equal(0.015, building.BitmapZoom, 3);
                WindowDriver.Drag(canvas, 0, 0, 1, 0);
                // The inside drag moves the image 1 to the right: X -1 becomes 0.
                Assert.Equal(0, building.BitmapPosition.X, 2);

                w.Click("tsbUndo");
                building = w.Get<MassBuilding>("building");
                Assert.Equal(-1, building.BitmapPosition.X, 2);
                // Undo takes back only the move, the last step; the resize keeps its 0.015 and
                // resize mode is off.
                Assert.Equal(0.015, building.BitmapZoom, 3);
                Assert.False(w.Get<ToolStripButton>("tsbResizeRef").Checked);
                using (Render(w)) { }
                w.Click("tsbResizeRef");
                WindowDriver.Drag(canvas, 0, 0, 0, 1);
                // A drag 1 up moves Y from -0.5 to 0.5.
                Assert.Equal(0.5, building.BitmapPosition.Y, 2);

                // With no shape chosen and point snapping on, the image still moves.
                w.Click("tsbNew");
                w.Click("tsbImportRef", image);
                w.Click("tsmiSnapPoint");
                w.Click("tsbResizeRef");
                WindowDriver.Drag(canvas, 0, 0, 1, 0);
                // A fresh import sits at X = -1, so the drag of 1 gives 0.
                Assert.Equal(0, w.Get<MassBuilding>("building").BitmapPosition.X, 2);
            }
        }

        [Fact]
        public void OutlineThicknessAndShadowsAreComputedAndDrawn()
        {
            using (var w = new WindowDriver())
            {
                w.Click("tsbOpen", Write("pm_view_two.xml", TwoSquares));
                w.Click("tsbOutline");
                // The overlapping squares give one outline, from X -0.5 to 1.
                var outline = w.Get<PointF[][]>("outline").Single();
                Assert.Equal(-0.5f, outline.Min(p => p.X), 3);
                Assert.Equal(1, outline.Max(p => p.X), 3);
                // (0.25, 0.5) lies on the outline's top edge, drawn black.
                Assert.Equal(Color.Black.ToArgb(), Along(w, 0.25f, 0.5f, 0.25f, 0.5f)[0].ToArgb());

                w.Click("tsbShowGrid");
                w.Click("tsbLoadAllBuildings", Write("pm_view_all.xml", Buildings));
                // Thickness: a line across each wing, drawn over it.
                Func<bool> purple = () => Along(w, -2.9f, 2, -1.1f, 2).Any(c => c.R > c.G + 40 && c.B > c.G + 40);
                Assert.False(purple());
                w.Click("tsbShowThickness");
                Assert.NotEmpty(w.Get<List<MassLine>>("thicknessLines"));
                Assert.True(purple());
                w.Click("tsbShowThickness");
                Assert.False(purple());

                // Shadows fall away from the sun, longer when it is lower.
                w.Get<ToolStripTextBox>("tstbShadow1").Text = "45";
                w.Get<ToolStripTextBox>("tstbShadow2").Text = "45";
                w.Click("tsbShadow");
                var high = w.Get<List<Tuple<PointF[][], bool[]>>>("allshadows")[0].Item1.SelectMany(p => p).ToArray();
                // The offsets match a shadow as long as the height 1 over the tangent of the
                // elevation: at 45 degrees it is 1, split sqrt(0.5) toward +X and +Y at azimuth
                // 45, from the wing's corner at (-1, 2.25).
                Assert.Equal(-1 + Math.Sqrt(0.5), high.Max(p => p.X), 2);
                Assert.Equal(2.25 + Math.Sqrt(0.5), high.Max(p => p.Y), 2);
                // (-0.6, 2.5) lies outside every wing, inside that shadow.
                Assert.True(Painted(w, -0.6f, 2.5f, -0.6f, 2.6f));
                w.Click("tsbShadow");
                Assert.False(Painted(w, -0.6f, 2.5f, -0.6f, 2.6f));
                w.Get<ToolStripTextBox>("tstbShadow1").Text = "30";
                w.Get<ToolStripTextBox>("tstbShadow2").Text = "135";
                w.Click("tsbShadow");
                var low = w.Get<List<Tuple<PointF[][], bool[]>>>("allshadows")[0].Item1.SelectMany(p => p).ToArray();
                // At 30 degrees the length is sqrt(3), giving sqrt(1.5) toward -X and +Y at
                // azimuth 135, from the L's left edge at X = -3.
                Assert.Equal(-3 - Math.Sqrt(1.5), low.Min(p => p.X), 2);
                Assert.Equal(2.25 + Math.Sqrt(1.5), low.Max(p => p.Y), 2);
                w.Click("tsbShadow");
                // Shadows and the set view are toggled off again, since ShowAllBuildings is
                // static.
                w.Click("tsbAllBuildings");
            }
        }

        [Fact]
        public void PanesTakeLayoutsPagesAndResetTheirViews()
        {
            using (var w = new WindowDriver())
            {
                var sw = new[] { "sw1", "sw2", "sw3", "sw4" }.Select(n => w.Get<SubWindow>(n)).ToArray();
                var top = w.Get<PaintCanvas>("pcMass");
                var d3 = w.Get<Control>("d3dvMass");
                w.Click("tsbNew");
                w.Click("tsmiAddRectangle");

                w.Click("tsmi4Win");
                // Each pane holds a ComboBox and one host control whose first child is the view;
                // in four-pane layout they show the top view, 3-D view, graph and hierarchy graph
                // in turn.
                Assert.Equal(new Control[] { top, d3, w.Get<PaintCanvas>("pcGraph"), w.Get<PaintCanvas>("pcHierarchyGraph") },
                    sw.Select(s => s.Controls.Cast<Control>().Single(c => !(c is ComboBox)).Controls[0]).ToArray());
                // Choosing a page another pane shows swaps the two.
                w.ShowPage("sw1", "3D View");
                // A view's grandparent is its pane, so the top view and the 3-D view have traded
                // panes.
                Assert.Same(sw[0], d3.Parent.Parent);
                Assert.Same(sw[1], top.Parent.Parent);
                Assert.Equal("Top View", sw[1].CurrentPage);
                // The 3-D view draws the building in its pane.
                using (var bmp = new Bitmap(d3.Width, d3.Height))
                    d3.DrawToBitmap(bmp, new Rectangle(Point.Empty, bmp.Size));

                // Panel2Collapsed of the three splitters, in the order main, left, right.
                var flags = new Func<bool[]>(() => new[] { "scMain", "scLeft", "scRight" }
                    .Select(n => w.Get<SplitContainer>(n).Panel2Collapsed).ToArray());
                w.Click("tsmi1Win");
                // One pane collapses the second panel of every splitter and keeps only the first
                // pane active.
                Assert.Equal(new[] { true, true, true }, flags());
                Assert.Equal(new[] { true, false, false, false }, sw.Select(s => s.Active).ToArray());
                w.Click("tsmi2Win");
                Assert.Equal(new[] { false, true, true }, flags());
                w.Click("tsmi3Win1");
                Assert.Equal(new[] { false, true, false }, flags());
                // The two three-pane layouts differ in which splitter keeps its second panel, and
                // so in whether the third or the fourth pane goes inactive.
                Assert.Equal(new[] { true, true, false, true }, sw.Select(s => s.Active).ToArray());
                w.Click("tsmi3Win2");
                Assert.Equal(new[] { false, false, true }, flags());
                Assert.Equal(new[] { true, true, true, false }, sw.Select(s => s.Active).ToArray());

                // Reset from the view's context menu.
                top.Zoom = 300;
                top.Center = new PointF(1, 2);
                WindowDriver.ContextMenu(top, new Point(5, 5));
                w.Click("tsmiViewerReset");
                // The context menu stays open after its item's click, so it is closed here.
                w.Get<ContextMenuStrip>("cmsViewer").Close();
                // Reset puts the zoom back to 100 and the centre at the origin.
                Assert.Equal(100, top.Zoom);
                Assert.Equal(PointF.Empty, top.Center);
            }
        }

        [Fact]
        public void ScreenshotWritesTopViewAnd3DImages()
        {
            string file = Path.Combine(dir, "pm_view_shot.xml");
            string topFile = Path.Combine(dir, "pm_view_shot_TopView.png");
            string file3D = Path.Combine(dir, "pm_view_shot_3D.png");
            using (var w = new WindowDriver())
            {
                w.Click("tsbOpen", Write("pm_view_two.xml", TwoSquares));
                // The shot writes two images named from the given file, with _TopView and _3D
                // added.
                w.Click("tsbScreenShot", file);
                var top = w.Get<PaintCanvas>("pcMass");
                using (var image = new Bitmap(topFile))
                {
                    Assert.Equal(top.Size, image.Size);
                    // The whole canvas is drawn, from its top row on.
                    Assert.Equal(255, image.GetPixel(0, 0).A);
                    Assert.Contains(Enumerable.Range(0, image.Width).Select(x => image.GetPixel(x, image.Height / 2)),
                        c => c.ToArgb() != Color.White.ToArgb());
                }
                using (var image = new Bitmap(file3D))
                    Assert.Equal(w.Get<Control>("d3dvMass").Size, image.Size);

                // The debug button moves every shape 8 down.
                w.Click("toolStripButton1");
                // Both squares started at Y = 0.
                Assert.Equal(new[] { -8f, -8f }, w.Get<MassBuilding>("building").Shapes.Select(s => s.Y).ToArray());
            }
        }
    }
}
