/*
 * Drives the constraint toolbox and the QCQP commands of the main window through WindowDriver, on
 * two squares laid out by WindowGraphTests.Squares. The first test lists candidate constraints for
 * the two selected shapes, filters them by type, adds and removes some, checks that the chosen one
 * is drawn, and saves and reopens the set. The second loads a constraint file, builds the QCQP,
 * exports it as text files, imports a solution and solves, checking the numbers at each stage.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ProceduralMass.Constraint;
using ProceduralMass.Editor;
using ProceduralMass.Mass;
using ProceduralMass.Mass.AbstractShape;
using ProceduralMass.Mass.Shape;
using ProceduralMass.Optimization;
using ProceduralMass.UI;
using Xunit;

namespace ProceduralMass.Tests
{
    public class WindowConstraintTests
    {
        /// <summary>
        /// Reads a private instance field of the toolbox by its name; a name that matches no field
        /// makes GetField return null and the call throw.
        /// </summary>
        private static T Part<T>(ConstraintToolbox box, string name)
        {
            return (T)typeof(ConstraintToolbox).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box);
        }

        /// <summary>
        /// Renders the control into a new bitmap of its own size; the caller disposes it.
        /// </summary>
        private static Bitmap Snap(Control c)
        {
            var bmp = new Bitmap(c.Width, c.Height);
            c.DrawToBitmap(bmp, new Rectangle(0, 0, c.Width, c.Height));
            return bmp;
        }

        /// <summary>
        /// Samples every second pixel in each direction, a quarter of them, so a change confined to
        /// odd rows or columns goes unseen; b must be at least as large as a.
        /// </summary>
        private static bool Same(Bitmap a, Bitmap b)
        {
            for (int x = 0; x < a.Width; x += 2)
                for (int y = 0; y < a.Height; y += 2)
                    if (a.GetPixel(x, y) != b.GetPixel(x, y))
                        return false;
            return true;
        }

        [Fact]
        public void ToolboxFindsAddsPreviewsRemovesAndFilesConstraints()
        {
            string file = Path.Combine(WindowGraphTests.Dir("pm_wcons"), "constraints.xml");
            using (var w = new WindowDriver())
            {
                var building = WindowGraphTests.Squares(w, 2);
                var list = w.Get<TreeView>("tvShape");
                WindowDriver.ClickNode(list.Nodes[0]);
                WindowDriver.ClickNode(list.Nodes[1], Keys.Control);
                w.Click("tsbConstraint");
                var box = w.Get<ConstraintToolbox>("constraintToolbox");
                var items = Part<ListBox>(box, "lbConstraint");
                Part<Button>(box, "btnNew").PerformClick();
                // New lists exactly the candidates that a fresh collection finds for the two
                // selected shapes.
                Assert.Equal(new ConstraintCollection().FindNewVariableConstraint(building.Shapes[0], building.Shapes[1]).Count, items.Items.Count);

                // Point to point alignments only: the bottom right corner of square 0 is the bottom
                // left one of square 1.
                Part<ComboBox>(box, "cbbType").SelectedIndex = 4;
                Part<ComboBox>(box, "cbbType1").SelectedIndex = 2;
                Part<ComboBox>(box, "cbbType2").SelectedIndex = 2;
                var corner = Assert.IsType<AlignmentConstraint>(items.Items[0]);
                Assert.Equal(ElementType.Point, corner.Element2Type);
                // Add takes the selected candidate, so one is selected first.
                items.SelectedIndex = 0;
                Part<Button>(box, "btnAdd").PerformClick();
                Part<ComboBox>(box, "cbbType").SelectedIndex = 1;
                var parallel = Assert.IsType<ParallelConstraint>(items.Items[0]);
                items.SelectedIndex = 0;
                Part<Button>(box, "btnAdd").PerformClick();
                // Square 0 as the axis: the mirror candidates follow the ones left.
                WindowDriver.ClickNode(list.Nodes[0]);
                Part<Button>(box, "btnSymmetry").PerformClick();
                Part<ComboBox>(box, "cbbType").SelectedIndex = 6;
                Assert.NotEmpty(items.Items);
                Assert.All(items.Items.Cast<object>(), c => Assert.IsType<SymmetryConstraint>(c));
                // After Finish, the first type filter lists the added constraints in the order
                // they were added, without any symmetry candidate.
                Part<Button>(box, "btnFinish").PerformClick();
                Part<ComboBox>(box, "cbbType").SelectedIndex = 0;
                var collection = w.Get<ConstraintCollection>("constraintCollection");
                Assert.Equal(new VariableConstraint[] { corner, parallel }, items.Items.Cast<VariableConstraint>().ToArray());

                // The chosen constraint is drawn on the top view.
                var canvas = w.Get<PaintCanvas>("pcMass");
                using (Bitmap before = Snap(canvas))
                {
                    // Choosing the parallel constraint redraws the canvas, which must then differ
                    // from the earlier snapshot.
                    items.SelectedIndex = 1;
                    using (Bitmap after = Snap(canvas))
                        Assert.False(Same(before, after));
                }
                // The menu's first item removes the selected parallel constraint from the form's
                // collection, leaving only the corner one.
                Part<ContextMenuStrip>(box, "cmsConstraint").Items[0].PerformClick();
                Assert.Equal(new VariableConstraint[] { corner }, collection.VariableConstraints.ToArray());

                w.Click("tsbSaveConstraints", file);
                w.Click("tsbOpenConstraints", file);
                var loaded = w.Get<ConstraintCollection>("constraintCollection");
                // Opening a file replaces the form's collection with a new object, and the loaded
                // constraint points at the building's existing shape object.
                Assert.NotSame(collection, loaded);
                Assert.True(corner.IsSame(loaded.VariableConstraints.Single()));
                Assert.Same(building.Shapes[1], loaded.VariableConstraints[0].Shape2);
            }
        }

        [Fact]
        public void QcqpIsBuiltExportedImportedAndSolved()
        {
            string dir = WindowGraphTests.Dir("pm_wqcqp"), export = WindowGraphTests.Dir("pm_wqcqp_out");
            using (var w = new WindowDriver())
            {
                var building = WindowGraphTests.Squares(w, 2);
                // Bottom sides parallel; the bottom right corner of square 0 on the bottom left
                // corner of square 1.
                File.WriteAllText(Path.Combine(dir, "rules.xml"), "<ConstraintCollection>"
                    + "<ParallelConstraint Shape1ID=\"0\" Shape2ID=\"1\" Line1Index=\"0\" Line2Index=\"0\" />"
                    + "<AlignmentConstraint Shape1ID=\"0\" Shape2ID=\"1\" Element1Type=\"Point\" Element1Index=\"1\" Element2Type=\"Point\" Element2Index=\"0\" />"
                    + "</ConstraintCollection>");
                w.Click("tsbOpenConstraints", Path.Combine(dir, "rules.xml"));
                w.Click("tsbGenerateGraph");
                w.Click("tsbBuild");
                var qcqp = w.Get<QCQP>("qcqp");
                // Each line of the last message box reports a constraint check, and every one must
                // read True.
                Assert.All(w.Messages.Last().TrimEnd('\n').Split('\n'), line => Assert.StartsWith("True", line));

                w.Get<FolderBrowserDialog>("fbdOutput").SelectedPath = export;
                w.Click("tsbOutput");
                // Per shape its corner and two sides; the corner rule gives the two linear equalities.
                Func<string, double[]> read = name => File.ReadAllText(Path.Combine(export, name + ".txt")).Split('\t').Select(double.Parse).ToArray();
                double[] x0 = read("X0"), nc = read("NC");
                // Six values per shape, its corner and two sides: square 0 has corner (-1, -1)
                // with sides (2, 0) and (0, 2); square 1 starts at (1, -1), which is (-1 + 2, -1 +
                // 0), so the corner rule already holds.
                Assert.Equal(new double[] { -1, -1, 2, 0, 0, 2, 1, -1, 2, 0, 0, 2 }, x0);
                // The counts of quadratic inequalities and equalities, then 0 and the 2 linear
                // equalities.
                Assert.Equal(new double[] { qcqp.QCIIndices.Count, qcqp.QCEIndices.Count, 0, 2 }, nc);
                // Four fixed files, four per quadratic constraint and three per linear equality
                // (LCEQ, LCEI, LCER).
                Assert.Equal(4 + 4 * (int)(nc[0] + nc[1]) + 3 * 2, Directory.GetFiles(export).Length);
                for (int k = 1; k <= 2; k++)
                {
                    double[] q = read("LCEQ" + k), at = read("LCEI" + k);
                    // The indices in LCEI are 1-based; coefficient times start value, summed, plus
                    // the constant is 0 because the corners already meet.
                    Assert.Equal(0, q.Select((c, i) => c * x0[(int)at[i] - 1]).Sum() + read("LCER" + k)[0], 9);
                }
                Assert.Equal(12, read("Q").Length);

                // A solution file: square 0 from (0, 0), 2 wide and 3 high.
                File.WriteAllText(Path.Combine(dir, "x.txt"), "0\t0\t2\t0\t0\t3\t1\t-1\t2\t0\t0\t2");
                w.Click("tsbInputOpt", Path.Combine(dir, "x.txt"));
                var r0 = (MassRectangle)building.Shapes[0];
                // Corner (0, 0) with sides (2, 0) and (0, 3) gives centre (1, 1.5) and size 2 x 3.
                Assert.Equal(new[] { 1, 1.5f, 2, 3 }, new[] { r0.X, r0.Y, r0.Size1, r0.Size2 });

                w.Click("tsbInitMatlab");
                // Fixes the random source so that the solve is repeatable.
                w.Set("rand", new Random(3));
                w.Click("tsbSolve");
                Assert.Equal(1, qcqp.Flag);
                Assert.All(w.Messages.Last().TrimEnd('\n').Split('\n'), line => Assert.StartsWith("True", line));
                // Moved from the start, and square 0's corner still on square 1's.
                var a0 = (MassAbstractParallelogram)r0.AbstractShape;
                var a1 = (MassAbstractParallelogram)building.Shapes[1].AbstractShape;
                // Size1 must differ from the imported 2 at two decimals, so the solver moved the
                // shape.
                Assert.NotEqual(2, r0.Size1, 2);
                // Square 0's base point plus VectorA still lands on square 1's base point, to four
                // decimals.
                Assert.Equal(a0.BasePoint.X + a0.VectorA.X, a1.BasePoint.X, 4);
                Assert.Equal(a0.BasePoint.Y + a0.VectorA.Y, a1.BasePoint.Y, 4);
            }
        }
    }
}
