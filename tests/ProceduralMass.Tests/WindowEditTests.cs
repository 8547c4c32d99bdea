/*
 * Tests drive the main window the way a user would, through a driver that clicks named toolbar and
 * menu items, sets tree selections, raises mouse, key, draw and grid events, and reads the
 * window's private fields by name. Each test starts a fresh design with tsbNew and reads the
 * result back through the building's shape list, so the assertions check the model and not only
 * the controls. Canvas positions are given in world coordinates, and the driver turns them into
 * pixels. Shape visibility lives in the static VisualManager, keyed by shape ID.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ProceduralMass.Common;
using ProceduralMass.Editor;
using ProceduralMass.Mass;
using ProceduralMass.Mass.Shape;
using ProceduralMass.UI;
using Xunit;

namespace ProceduralMass.Tests
{
    /// <summary>
    /// The editing jobs of the main window, used through its toolbar, shape list, property grid and
    /// the mouse on the top view.
    /// </summary>
    public class WindowEditTests
    {
        /// <summary>
        /// Values reached through mouse drags land on whole pixels, so they are checked within 0.02
        /// of the expected value; for example, an expected 1 accepts anything from 0.98 to 1.02.
        /// </summary>
        private static void Near(float expected, float actual)
        {
            Assert.InRange(actual, expected - 0.02f, expected + 0.02f);
        }

        /// <summary>
        /// Reads the building fresh from the window on each call, so a list changed by undo, remove
        /// or open is seen as it is now.
        /// </summary>
        private static MassShape[] Shapes(WindowDriver w)
        {
            return w.Get<MassBuilding>("building").Shapes.ToArray();
        }

        [Fact]
        public void EveryShapeTypeIsAddedSavedAndOpenedAgain()
        {
            string file = Path.Combine(WindowGraphTests.Dir("pm_window_doc"), "pm_window_doc.xml");
            // The seven shape types in enum order 0 to 6, which must match the order of the menu
            // items clicked below.
            var types = Enumerable.Range(0, 7).Select(i => (MassShapeType)i).ToList();
            using (var w = new WindowDriver())
            {
                w.Click("tsbNew");
                foreach (var item in new[] { "tsmiAddRectangle", "tsmiAddGeneralTriangle", "tsmiRightTriangle",
                    "tsmiAddParallelogram", "tsmiRhombus", "tsmiSquare", "tsmiEquilateralTriangle" })
                {
                    w.Click(item);
                }
                // The split button's body adds the type added last once more, in edit mode.
                w.Click("tssbAdd");
                // The split button's extra shape is the eighth, so eight tree nodes are expected,
                // one per shape.
                types.Add(MassShapeType.EquilateralTriangle);
                Assert.Equal(types.ToArray(), Shapes(w).Select(s => s.ShapeType).ToArray());
                Assert.True(w.Get<ToolStripButton>("tsbEdit").Checked);
                Assert.Equal(8, w.Get<TreeView>("tvShape").Nodes.Count);

                // The extra argument is the path the driver gives to the save or open dialog.
                w.Click("tsbSave", file);
                w.Click("tsbNew");
                Assert.Empty(Shapes(w));
                // A design without shapes opens as an empty one.
                string empty = Path.Combine(Path.GetDirectoryName(file), "pm_window_empty.xml");
                w.Click("tsbSave", empty);
                w.Click("tsbOpen", empty);
                Assert.Empty(Shapes(w));

                w.Click("tsbOpen", file);
                Assert.Equal(types.ToArray(), Shapes(w).Select(s => s.ShapeType).ToArray());
                // An opened design keeps its shape IDs 0 to 7 in list order.
                Assert.Equal(Enumerable.Range(0, 8).ToArray(), Shapes(w).Select(s => s.ID).ToArray());
                // New shapes number on after the opened ones.
                w.Click("tsmiSquare");
                // The highest opened ID is 7, so the next shape gets 8.
                Assert.Equal(8, Shapes(w).Last().ID);
            }
        }

        [Fact]
        public void ShapesAreClonedReorderedRemovedUndoneAndRenumbered()
        {
            using (var w = new WindowDriver())
            {
                var tree = w.Get<TreeView>("tvShape");
                w.Click("tsbNew");
                w.Click("tsmiAddRectangle");
                ((MassRectangle)Shapes(w)[0]).Size1 = 3;
                w.Click("tsmiSquare");
                // Selecting the rectangle makes it the shape that is cloned; the clone is added at
                // the end with the next ID, 2.
                tree.SelectedNode = tree.Nodes[0];

                w.Click("tsbClone");
                var clone = Shapes(w)[2] as MassRectangle;
                Assert.Equal(3, clone.Size1);
                Assert.Equal(2, clone.ID);

                // The order 0, 2, 1 shows the clone is the selected shape after cloning, since it
                // moves above the square.
                w.Click("tsbMoveUp");
                Assert.Equal(new[] { 0, 2, 1 }, Shapes(w).Select(s => s.ID).ToArray());
                w.Click("tsbMoveDown");
                Assert.Equal(new[] { 0, 1, 2 }, Shapes(w).Select(s => s.ID).ToArray());

                // The clone, still selected, is removed, and its tree node goes with it; undo
                // brings both back.
                w.Click("tsbRemove");
                Assert.Equal(new[] { 0, 1 }, Shapes(w).Select(s => s.ID).ToArray());
                Assert.Equal(2, tree.Nodes.Count);
                w.Click("tsbUndo");
                Assert.Equal(new[] { 0, 1, 2 }, Shapes(w).Select(s => s.ID).ToArray());
                Assert.Equal(3, tree.Nodes.Count);

                // Removing the square leaves IDs 0 and 2, which renumbering closes up to 0 and 1.
                tree.SelectedNode = tree.Nodes[1];
                w.Click("tsbRemove");
                w.Click("tsbRegeneID");
                Assert.Equal(new[] { 0, 1 }, Shapes(w).Select(s => s.ID).ToArray());
                Assert.Equal(new[] { MassShapeType.Rectangle, MassShapeType.Rectangle }, Shapes(w).Select(s => s.ShapeType).ToArray());
            }
        }

        [Fact]
        public void ShapesAreMovedAndResizedWithTheMouseAndEscapeCancels()
        {
            using (var w = new WindowDriver())
            {
                var canvas = w.Get<PaintCanvas>("pcMass");
                w.Click("tsbNew");
                w.Click("tsmiAddRectangle");
                // The new rectangle starts centred at the origin with sizes of 1, as the traces
                // below assume.
                var rect = (MassRectangle)Shapes(w)[0];

                // The centre moves the shape, a corner sizes it about the centre.
                WindowDriver.Drag(canvas, 0, 0, 1, 0.5f);
                Near(1, rect.X);
                Near(0.5f, rect.Y);
                // After the move the centre is (1, 0.5) and a corner is at (1.5, 1); dragging that
                // corner to (2, 1.5) puts it 1 from the centre on each axis, so both sizes become
                // 2.
                WindowDriver.Drag(canvas, 1.5f, 1, 2, 1.5f);
                Near(2, rect.Size1);
                Near(2, rect.Size2);

                // Escape while dragging puts the corner back; undo then returns to before the
                // corner drag.
                WindowDriver.Mouse(canvas, "Down", WindowDriver.Pixel(canvas, 2, 1.5f));
                // The corner is now at (2, 1.5); moving it to (3, 2.5) puts it 2 from the centre,
                // giving a size of 4 before the escape.
                WindowDriver.Mouse(canvas, "Move", WindowDriver.Pixel(canvas, 3, 2.5f));
                Near(4, rect.Size1);
                WindowDriver.Raise(canvas, "OnKeyDown", new KeyEventArgs(Keys.Escape));
                WindowDriver.Mouse(canvas, "Up", WindowDriver.Pixel(canvas, 3, 2.5f));
                Near(2, rect.Size1);
                // Undo restores size 1 at X = 1, the state from before the first corner drag, so
                // the cancelled drag left no undo step of its own.
                w.Click("tsbUndo");
                // The shape is read again from the building so that the checks after undo look at
                // the list's current rectangle.
                rect = (MassRectangle)Shapes(w)[0];
                Near(1, rect.Size1);
                Near(1, rect.X);

                // Out of edit mode the mouse changes nothing.
                w.Get<TreeView>("tvShape").SelectedNode = w.Get<TreeView>("tvShape").Nodes[0];
                // Edit mode is switched on and then off again, leaving the selected shape out of
                // edit mode.
                w.Click("tsbEdit");
                Assert.True(w.Get<ToolStripButton>("tsbEdit").Checked);
                w.Click("tsbEdit");
                WindowDriver.Drag(canvas, 1, 0.5f, 3, 3);
                Near(1, rect.X);
            }
        }

        [Fact]
        public void DragsSnapToGridPointsAndLinesAndKeepTheLockedDirection()
        {
            using (var w = new WindowDriver())
            {
                var canvas = w.Get<PaintCanvas>("pcMass");
                var draw = w.Get<CanvasDraw>("canvasDraw");
                w.Click("tsbNew");
                w.Click("tsmiAddRectangle");
                w.Click("tsmiAddRectangle");
                var rect = (MassRectangle)Shapes(w)[1];
                // The first rectangle stays at the origin, spanning -0.5 to 0.5, and gives the
                // snap targets below.
                rect.X = 3;

                // The snap items exclude one another; clicking the checked one turns snapping off.
                w.Click("tsmiSnapGrid");
                w.Click("tsmiSnapLine");
                Assert.Equal(CanvasSnapMode.Line, draw.CurrentSnapMode);
                Assert.False(w.Get<ToolStripMenuItem>("tsmiSnapGrid").Checked);
                // Line: the left side comes flush with the right side of the other rectangle.
                WindowDriver.Drag(canvas, 3, 0, 1.03f, 0.3f);
                Near(1, rect.X);
                Near(0.3f, rect.Y);
                // Point: the pointer takes the other rectangle's corner coordinates.
                w.Click("tsmiSnapPoint");
                // The pointer at (0.52, 0.53) snaps to the corner (0.5, 0.5). The drag started on
                // the centre, so X and Y become exactly 0.5.
                WindowDriver.Drag(canvas, 1, 0.3f, 0.52f, 0.53f);
                Assert.Equal(0.5f, rect.X);
                Assert.Equal(0.5f, rect.Y);
                // Grid: 0.1 apart.
                w.Click("tsmiSnapGrid");
                // 0.93 and 0.67 round to the nearest 0.1, giving 0.9 and 0.7.
                WindowDriver.Drag(canvas, 0.5f, 0.5f, 0.93f, 0.67f);
                Assert.Equal(0.9f, rect.X, 4);
                Assert.Equal(0.7f, rect.Y, 4);
                w.Click("tsmiSnapGrid");
                Assert.Equal(CanvasSnapMode.None, draw.CurrentSnapMode);

                w.Click("tsmiLockDirectionHorizontalWorld");
                // With the world horizontal lock, only X follows the diagonal drag.
                WindowDriver.Drag(canvas, 0.9f, 0.7f, 1.9f, 1.7f);
                Near(1.9f, rect.X);
                Near(0.7f, rect.Y);
                w.Click("tsmiLockDirectionVerticalWorld");
                WindowDriver.Drag(canvas, 1.9f, 0.7f, 2.9f, 1.7f);
                Near(1.9f, rect.X);
                Near(1.7f, rect.Y);
                // Turned a quarter, the local x axis is the world's y axis.
                rect.Rotation = (float)(Math.PI / 2);
                w.Click("tsmiLockDirectionHorizontalLocal");
                WindowDriver.Drag(canvas, 1.9f, 1.7f, 2.9f, 2.7f);
                Near(1.9f, rect.X);
                Near(2.7f, rect.Y);
                w.Click("tsmiLockDirectionVerticalLocal");
                WindowDriver.Drag(canvas, 1.9f, 2.7f, 2.9f, 3.7f);
                Near(2.9f, rect.X);
                Near(2.7f, rect.Y);
                // The five lock items are exclusive: only the last one clicked stays checked.
                Assert.Equal(new[] { false, false, false, false, true }, new[] { "tsmiLockDirectionAll",
                    "tsmiLockDirectionHorizontalWorld", "tsmiLockDirectionVerticalWorld", "tsmiLockDirectionHorizontalLocal",
                    "tsmiLockDirectionVerticalLocal" }.Select(n => w.Get<ToolStripMenuItem>(n).Checked).ToArray());
                // With the all-directions setting, both coordinates follow the drag again.
                w.Click("tsmiLockDirectionAll");
                WindowDriver.Drag(canvas, 2.9f, 2.7f, 3.9f, 3.7f);
                Near(3.9f, rect.X);
                Near(3.7f, rect.Y);
            }
        }

        [Fact]
        public void PropertyGridEditsTheShapeAndItsLocks()
        {
            using (var w = new WindowDriver())
            {
                var grid = w.Get<PropertyGrid>("pgShape");
                w.Click("tsbNew");
                w.Click("tsmiAddRectangle");
                var rect = (MassRectangle)Shapes(w)[0];

                // The locked tab shows one value per property; setting Rotation to True locks only
                // that property.
                WindowDriver.SelectPropertyTab(grid, typeof(LockedPropertyTab));
                WindowDriver.EditProperty(grid, "Rotation", "True");
                Assert.True(rect.GetLocked("Rotation"));
                Assert.False(rect.GetLocked("X"));
                // The standard properties tab is looked up by reflection from the Windows Forms
                // assembly, since its type is not public.
                WindowDriver.SelectPropertyTab(grid, typeof(PropertyGrid).Assembly.GetType("System.Windows.Forms.PropertyGridInternal.PropertiesTab"));

                // Degrees in the grid, radians in the shape; an edit is an undo step.
                WindowDriver.EditProperty(grid, "Rotation", "30");
                Assert.Equal(Math.PI / 6, rect.Rotation, 4);
                // The edited grid item is kept so its change event can be raised with the old
                // value.
                GridItem size = WindowDriver.EditProperty(grid, "Size1", "2.5");
                Assert.Equal(2.5f, rect.Size1);
                // The step holds the value from before the edit, which .NET's grid reports with
                // the change (Mono's grid reports the new value there).
                WindowDriver.Raise(grid, "OnPropertyValueChanged", new PropertyValueChangedEventArgs(size, 1f));
                // Undo reverses only the last step, the size edit, so Size1 goes back to 1 while
                // the rotation stays at π/6.
                w.Click("tsbUndo");
                Assert.Equal(1, ((MassRectangle)Shapes(w)[0]).Size1);
                Assert.Equal(Math.PI / 6, Shapes(w)[0].Rotation, 4);
            }
        }

        [Fact]
        public void ShapeListShowsThumbnailsSelectsHidesAndFollowsArrowKeys()
        {
            using (var w = new WindowDriver())
            {
                var tree = w.Get<TreeView>("tvShape");
                w.Click("tsbNew");
                w.Click("tsmiAddRectangle");
                w.Click("tsmiSquare");
                w.Click("tsmiRhombus");
                var shapes = Shapes(w);

                // A click on the thumbnail selects its shape for the canvas and the grid.
                WindowDriver.ClickNode(tree.Nodes[0]);
                Assert.Same(shapes[0], w.Get<CanvasDraw>("canvasDraw").Shape);
                Assert.Same(shapes[0], w.Get<PropertyGrid>("pgShape").SelectedObjects.Single());

                // The preview event goes first so the tree takes the arrow key as input; Down then
                // selects the next shape.
                WindowDriver.Raise(tree, "OnPreviewKeyDown", new PreviewKeyDownEventArgs(Keys.Down));
                WindowDriver.Raise(tree, "OnKeyDown", new KeyEventArgs(Keys.Down));
                Assert.Same(shapes[1], w.Get<CanvasDraw>("canvasDraw").Shape);

                // The thumbnail: the shape's outline on the selection's highlight.
                using (var bmp = new Bitmap(tree.Width, tree.Height))
                using (var g = Graphics.FromImage(bmp))
                {
                    g.Clear(Color.White);
                    var node = tree.Nodes[1];
                    WindowDriver.Raise(tree, "OnDrawNode", new DrawTreeNodeEventArgs(g, node, node.Bounds, TreeNodeStates.Selected));
                    // Samples 64 pixels along a row 32 pixels below the node's top, where the
                    // thumbnail is drawn.
                    var colors = Enumerable.Range(node.Bounds.Left, 64).Select(x => bmp.GetPixel(x, node.Bounds.Top + 32).ToArgb()).ToList();
                    Assert.Contains(shapes[1].Color.ToArgb(), colors);
                    Assert.Contains(SystemColors.Highlight.ToArgb(), colors);
                }

                // The check box shows and hides the shape.
                tree.Nodes[2].Checked = false;
                Assert.False(VisualManager.GetStyle(shapes[2].ID).Visible);
                tree.Nodes[2].Checked = true;
                Assert.True(VisualManager.GetStyle(shapes[2].ID).Visible);
            }
        }
    }
}
