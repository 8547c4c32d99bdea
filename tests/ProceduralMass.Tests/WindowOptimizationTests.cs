using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using ProceduralMass.Common;
using ProceduralMass.Mass;
using ProceduralMass.Mass.Shape;
using ProceduralMass.Variation;
using Xunit;

namespace ProceduralMass.Tests
{
    // The optimisation and variation jobs on the loaded building set (jobs 45, 47-50, 55). Their
    // QPs go through octave-cli, one call per solve, so the inputs keep the solves few.
    public class WindowOptimizationTests : IDisposable
    {
        /// <summary>
        /// The window with a set of buildings of the given height, building i at Y = -8 i on its
        /// own parcel: "bar" is a 4 x 1 bar of two 2 x 1 rectangles on a 4.5 x 5 parcel around it,
        /// "u" a U of a 4 x 1 bar and two 1 x 1.5 arms on its ends, open to +Y, on that parcel,
        /// "tight" one 2 x 1 rectangle on a parcel of its own outline, where it cannot move.
        /// </summary>
        private static WindowDriver Setup(string dir, int count, string layout, float height = 1)
        {
            var w = new WindowDriver();
            // Four windows, the first dragged small: the views the jobs snapshot are small.
            w.Click("tsmi4Win");
            w.Get<SplitContainer>("scMain").SplitterDistance = 240;
            w.Get<SplitContainer>("scLeft").SplitterDistance = 160;
            Application.DoEvents();
            var r = WindowGraphTests.Squares(w, layout == "u" ? 3 : layout == "bar" ? 2 : 1).Shapes.Cast<MassRectangle>().ToList();
            var parcels = new List<string>();
            var buildings = new List<string>();
            for (int i = 0; i < count; i++)
            {
                float y = -8 * i;
                // The first pass makes the parcel, the second the building.
                for (int pass = 0; pass < 2; pass++)
                {
                    bool parcel = pass == 0 && layout != "tight";
                    float s2 = parcel ? 5 : 1;
                    if (layout == "u")
                    {
                        Place(r[0], 1, y, parcel ? 4.5f : 4, s2, height);
                        Place(r[1], -0.5f, y + 1.25f, 1, 1.5f, height);
                        Place(r[2], 2.5f, y + 1.25f, 1, 1.5f, height);
                    }
                    else
                    {
                        Place(r[0], 0, y, parcel ? 2.5f : 2, s2, height);
                        if (layout == "bar")
                            Place(r[1], 2, y, parcel ? 2.5f : 2, s2, height);
                    }
                    string file = Path.Combine(dir, (pass == 0 ? "parcel" : "building") + i + ".xml");
                    w.Click(pass == 0 ? "tsbSaveParcel" : "tsbSave", file);
                    (pass == 0 ? parcels : buildings).Add(file);
                }
            }
            w.Click("tsbLoadParcel", Join(parcels, "Parcels", Path.Combine(dir, "parcels.xml")));
            w.Click("tsbLoadAllBuildings", Join(buildings, "MassBuildings", Path.Combine(dir, "set.xml")));
            return w;
        }

        private static void Place(MassRectangle r, float x, float y, float size1, float size2, float height)
        {
            r.X = x;
            r.Y = y;
            r.Size1 = size1;
            r.Size2 = size2;
            r.Height = height;
        }

        /// <summary>
        /// The files' buildings or parcels in one file under the given root.
        /// </summary>
        private static string Join(IEnumerable<string> files, string root, string path)
        {
            var doc = new XmlDocument();
            doc.AppendChild(doc.CreateElement(root));
            foreach (string file in files)
            {
                var part = new XmlDocument();
                part.Load(file);
                XmlNode node = root == part.DocumentElement.Name ? part.DocumentElement.FirstChild : part.DocumentElement;
                doc.DocumentElement.AppendChild(doc.ImportNode(node, true));
            }
            doc.Save(path);
            return path;
        }

        private static string[][] Csv(string path)
        {
            return File.ReadAllLines(path).Select(l => l.Split(',')).ToArray();
        }

        private static double Num(string cell)
        {
            return double.Parse(cell, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The rectangles of the buildings in a saved set, as X, Y, Size1, Size2 each.
        /// </summary>
        private static float[][] Saved(string path)
        {
            return WindowGenerationTests.LoadSet(path).Select(X).ToArray();
        }

        private static float[] X(MassBuilding building)
        {
            return building.Shapes.Cast<MassRectangle>().SelectMany(r => new[] { r.X, r.Y, r.Size1, r.Size2 }).ToArray();
        }

        /// <summary>
        /// The loads show all buildings and the parcels, and the jobs fill the shapes: the
        /// display is set back for the tests that follow.
        /// </summary>
        public void Dispose()
        {
            VisualManager.ShowAllBuildings = VisualManager.ShowParcel = VisualManager.Fill = false;
        }

        [Fact]
        public void HeatAreaFloorSpaceAndHeatItemStepsMoveTheirValuesAsTheyAim()
        {
            string dir = WindowGraphTests.Dir("pm_wopt_goal");
            using (var w = Setup(dir, 1, "bar"))
            {
                var values = new Dictionary<string, double[]>();
                foreach (string job in new[] { "Heat", "BuildingArea", "FloorspaceArea", "Item" })
                {
                    w.Click("tsbLoadAllBuildings", Path.Combine(dir, "set.xml"));
                    w.Click("tsbOptimize" + job, Path.Combine(dir, job + ".xml"));
                    var rows = Csv(Path.Combine(dir, job + "_Function.csv"));
                    if (job == "Item")
                        Assert.Equal("Heat_B0", rows[0].Single());
                    values[job] = rows.Skip(job == "Item" ? 1 : 0).Select(r => Num(r.Single())).ToArray();
                    Assert.Equal(101, values[job].Length);
                    Assert.True(File.Exists(Path.Combine(dir, job + "__TopView.png")));
                    Assert.True(File.Exists(Path.Combine(dir, job + "_99_TopView.png")));
                }
                // Walls and roof over floor area of the 4 x 1 x 1 bar: (2 (4 + 1) + 4) / 4.
                Assert.Equal(3.5, values["Heat"][0], 4);
                Assert.True(values["Heat"].Last() < 3);
                // Footprint over parcel area, 4 / 22.5, pushed to 0.4 (footprint) and 2 (floors).
                Assert.Equal(4 / 22.5, values["BuildingArea"][0], 4);
                Assert.Equal(0.4, values["BuildingArea"].Last(), 1);
                Assert.Equal(4 / 22.5, values["FloorspaceArea"][0], 4);
                Assert.True(values["FloorspaceArea"].Last() > 0.4);
                Assert.True(values["Item"].Last() < values["Item"][0] - 0.1);
                // The item's steps are projected into the parcel.
                var parcel = w.Get<List<Parcel>>("parcels")[0];
                Assert.All(w.Get<List<MassBuilding>>("allBuildings")[0].Shapes, s => Assert.True(parcel.IsInside(s)));
            }
        }

        [Fact]
        public void CourtyardOfAUIsFoundAndOptimisedTowardItsBestProportion()
        {
            string dir = WindowGraphTests.Dir("pm_wopt_courtyard");
            using (var w = Setup(dir, 1, "u"))
            {
                w.Click("tsbCourtyard");
                var courtyards = w.Get<List<Tuple<List<PointF>, bool>>>("courtyards");
                var open = Assert.Single(courtyards);
                Assert.False(open.Item2);
                Assert.Equal(new[] { new PointF(2, 2), new PointF(2, 0.5f), new PointF(0, 0.5f), new PointF(0, 2) }, open.Item1);

                var building = w.Get<List<MassBuilding>>("allBuildings")[0];
                var go = new GradientOptimizer { Building = building };
                // Area over open perimeter squared: 2 x 1.5 / (1.5 + 2 + 1.5)^2.
                Assert.Equal(0.12, go.CalCurrentCourtyardValue(open.Item1, open.Item2), 6);
                w.Click("tsbOptimizeCourtyard", Path.Combine(dir, "court.xml"));
                Assert.True(File.Exists(Path.Combine(dir, "court_00_1.png")));
                Assert.True(File.Exists(Path.Combine(dir, "court_99_2.png")));
                // The best is 1/8, for a courtyard twice as wide as deep.
                open = Assert.Single(courtyards);
                double value = go.CalCurrentCourtyardValue(open.Item1, open.Item2);
                Assert.InRange(value, 0.1245, 0.125);
            }
        }

        [Fact]
        public void CourtyardOptimisationEndsOnceNoCourtyardIsLeft()
        {
            string dir = WindowGraphTests.Dir("pm_wopt_courtyard_gone");
            using (var w = Setup(dir, 1, "u"))
            {
                // Two 1 x 3 arms that share only 0.1 of the 2 wide base: widening their 1.8 x 3
                // courtyard pulls them off it.
                var r = w.Get<List<MassBuilding>>("allBuildings")[0].Shapes.Cast<MassRectangle>().ToList();
                Place(r[0], 1, 0, 2, 1, 1);
                Place(r[1], -0.4f, 2, 1, 3, 1);
                Place(r[2], 2.4f, 2, 1, 3, 1);
                w.Click("tsbOptimizeCourtyard", Path.Combine(dir, "court.xml"));
                Assert.Empty(w.Get<List<Tuple<List<PointF>, bool>>>("courtyards"));
                Assert.True(File.Exists(Path.Combine(dir, "court_00_2.png")));
                Assert.False(File.Exists(Path.Combine(dir, "court_99_1.png")));
            }
        }

        [Fact]
        public void ShadowOptimisationMovesTheShadedBuildingOutOfItsNeighboursShadow()
        {
            string dir = WindowGraphTests.Dir("pm_wopt_shadow");
            // Light 45 degrees high towards +Y (azimuth 90): building 1, 8 high, shades building 0
            // up to Y = 0.5.
            using (var w = Setup(dir, 2, "bar", 8))
            {
                w.Get<ToolStripTextBox>("tstbShadow2").Text = "90";
                // Fixed buildings loaded beside the set play no part in this job.
                w.Click("tsbLoadFixedBuildings", Join(new[] { Path.Combine(dir, "building1.xml") }, "MassBuildings", Path.Combine(dir, "fixed.xml")));
                w.Click("tsbOptimizeShadow", Path.Combine(dir, "shadow.xml"));
                var rows = Csv(Path.Combine(dir, "shadow_Function.csv"));
                Assert.Equal(new[] { "Shadow_B0", "Shadow_B1" }, rows[0]);
                Assert.Equal(102, rows.Length);
                Assert.True(Num(rows[1][0]) > 0);
                Assert.Equal(0, Num(rows[1][1]));
                // Building 1 lies in no shadow, so it has no gradient and stays.
                Assert.All(rows.Skip(2), r => Assert.Equal("-", r[1]));
                var buildings = w.Get<List<MassBuilding>>("allBuildings");
                Assert.Equal(Saved(Path.Combine(dir, "set.xml"))[1], X(buildings[1]));
                Assert.All(buildings[0].Shapes.Cast<MassRectangle>(), r => Assert.True(r.Y - r.Size2 / 2 > 0.45));
                Assert.True(File.Exists(Path.Combine(dir, "shadow_99_TopView.png")));
            }
        }

        [Fact]
        public void OptimiseAllTestAndShrinkStepTheSetAndTabulateItsEnergies()
        {
            string dir = WindowGraphTests.Dir("pm_wopt_all");
            string[] shrink;
            using (var w = Setup(dir, 1, "bar"))
            {
                w.Click("tsbOptimizeAll", Path.Combine(dir, "all.xml"));
                var rows = Csv(Path.Combine(dir, "all_Function.csv"));
                Assert.Equal(101, rows.Length);
                // No courtyard; footprint and floor area over the parcel, 4 / 22.5; heat 3.5.
                Assert.Equal(new[] { 0, 4 / 22.5, 4 / 22.5, 3.5 }, rows[0].Select(Num).ToArray(), new Close());
                Assert.True(Num(rows[100][3]) < 3.5);
                Assert.True(File.Exists(Path.Combine(dir, "all_99_3D.png")));
            }
            using (var w = Setup(dir, 2, "bar", 8))
            {
                w.Get<ToolStripTextBox>("tstbShadow2").Text = "90";
                // The optimiser's own step count; the jobs take it as it is.
                w.Get<ConstrainedGradientOptimization>("cgo").StepCount = 1;
                w.Click("tsbOptimizeTest", Path.Combine(dir, "test.xml"));
                var rows = Csv(Path.Combine(dir, "test_Function.csv"));
                Assert.Equal("Heat_B0,Area_B0,Courtyard_B0,Shadow_B0,Overall_B0,Heat_B1,Area_B1,Courtyard_B1,Shadow_B1,Overall_B1", string.Join(",", rows[0]));
                // The starting energies, then those after the step.
                Assert.Equal(3, rows.Length);
                Assert.True(Num(rows[1][3]) > 0);
                Assert.Equal(0, Num(rows[1][8]));
                Assert.Equal(Saved(Path.Combine(dir, "test_00.xml")), w.Get<List<MassBuilding>>("allBuildings").Select(X).ToArray());
                Assert.NotEqual(Saved(Path.Combine(dir, "set.xml"))[0], Saved(Path.Combine(dir, "test_00.xml"))[0]);

                w.Click("tsbShrink", Path.Combine(dir, "shrink.xml"));
                shrink = Csv(Path.Combine(dir, "shrink_Function.csv"))[1];
                // Both sizes of every rectangle shrink.
                var before = Saved(Path.Combine(dir, "test_00.xml"));
                var after = Saved(Path.Combine(dir, "shrink_00.xml"));
                for (int b = 0; b < 2; b++)
                    for (int k = 2; k < before[b].Length; k += 4)
                        Assert.True(after[b][k] < before[b][k] && after[b][k + 1] < before[b][k + 1]);
            }
            // The energies a shrink starts from depend only on the set, not on what ran before.
            File.Copy(Path.Combine(dir, "test_00.xml"), Path.Combine(dir, "start.xml"));
            using (var w = Setup(dir, 2, "bar", 8))
            {
                w.Get<ToolStripTextBox>("tstbShadow2").Text = "90";
                w.Get<ConstrainedGradientOptimization>("cgo").StepCount = 1;
                w.Click("tsbLoadAllBuildings", Path.Combine(dir, "start.xml"));
                w.Click("tsbShrink", Path.Combine(dir, "shrink2.xml"));
                Assert.Equal(shrink, Csv(Path.Combine(dir, "shrink2_Function.csv"))[1]);
            }
        }

        private class Close : IEqualityComparer<double>
        {
            public bool Equals(double a, double b) { return Math.Abs(a - b) < 1e-4; }
            public int GetHashCode(double a) { return 0; }
        }

        [Fact]
        public void TangentVariationLogsItsWalkAndVariesTheSetTowardItsTargets()
        {
            string dir = WindowGraphTests.Dir("pm_wopt_tangent");
            using (var w = Setup(dir, 1, "bar"))
            {
                w.Get<ToolStripTextBox>("tstbEnergy").Text = "0.5";
                float[] start = Saved(Path.Combine(dir, "set.xml"))[0];
                w.Click("tsbTangentLog", Path.Combine(dir, "log.xml"));
                float[] end = X(w.Get<List<MassBuilding>>("allBuildings")[0]);
                Assert.True(end.Zip(start, (a, b) => (a - b) * (a - b)).Sum() > 0.01);
                var parcel = w.Get<List<Parcel>>("parcels")[0];
                Assert.All(w.Get<List<MassBuilding>>("allBuildings")[0].Shapes, s => Assert.True(parcel.IsInside(s)));
                // Each step is logged before and after its projection and after its line search,
                // with frames from the last step's end and from the projection to this end.
                int steps = Directory.GetFiles(dir, "log_*_2.xml").Length;
                Assert.InRange(steps, 1, 20);
                string last = "log_" + (steps - 1).ToString("00");
                Assert.Equal(end, Saved(Path.Combine(dir, last + "_2.xml"))[0]);
                Assert.Equal(start, Saved(Path.Combine(dir, "log_00_I_00.xml"))[0]);
                Assert.Equal(Saved(Path.Combine(dir, last + "_1.xml"))[0], Saved(Path.Combine(dir, last + "_L_00.xml"))[0]);
                Assert.Equal(24 * steps, Directory.GetFiles(dir, "log_*_I_*.xml").Length);
                Assert.Equal(16 * steps, Directory.GetFiles(dir, "log_*_L_*.xml").Length);
                Assert.True(File.Exists(Path.Combine(dir, last + "_0_TopView.png")));
            }

            // A rectangle on its own outline cannot move: every round gives it back unchanged.
            dir = WindowGraphTests.Dir("pm_wopt_tangent1");
            using (var w = Setup(dir, 1, "tight"))
            {
                File.WriteAllText(Path.Combine(dir, "Target.txt"), "0.5\n");
                w.Click("tsbTangent", Path.Combine(dir, "var.xml"));
                Assert.Equal("Finished!", w.Messages.Last());
                var rows = Csv(Path.Combine(dir, "var_Function_1_10.csv"));
                Assert.Equal("Heat_0,Area_0,Courtyard_0,All_0,Distance_0", string.Join(",", rows[0]));
                Assert.Equal(102, rows.Length);
                Assert.Equal("", rows[1][4]);
                Assert.All(rows.Skip(2), r => Assert.Equal(rows[1].Take(4).Select(Num), r.Take(4).Select(Num), new Close()));
                Assert.All(rows.Skip(2), r => Assert.Equal(0, Num(r[4])));
                Assert.Equal(Saved(Path.Combine(dir, "set.xml")), Saved(Path.Combine(dir, "var_99.xml")));
            }
        }

        [Fact]
        public void ParisAndSkyscraperScenariosRunTheirHundredVariations()
        {
            string dir = WindowGraphTests.Dir("pm_wopt_paris");
            using (var w = Setup(dir, 1, "tight"))
            {
                w.Get<ToolStripTextBox>("tstbEnergy").Text = "0.5";
                w.Click("tsbCreateParis", Path.Combine(dir, "set.xml"), Path.Combine(dir, "paris.xml"));
                Assert.Equal("Finished!", w.Messages.Last());
                Assert.Equal(Saved(Path.Combine(dir, "set.xml")), Saved(Path.Combine(dir, "paris_99.xml")));
                Assert.True(File.Exists(Path.Combine(dir, "paris_99_TopView.png")));

                w.Get<ConstrainedGradientOptimization>("cgo").StepCount = 1;
                w.Click("tsbSkyscraper", Path.Combine(dir, "sky.xml"));
                Assert.Equal("Finished!", w.Messages.Last());
                var opt = Csv(Path.Combine(dir, "opt", "opt_Function.csv"));
                Assert.Equal(6, opt[0].Length);
                Assert.Equal(3, opt.Length);
                // The optimised overall energy is the variations' target.
                Assert.Equal(opt[2].Last(), File.ReadAllText(Path.Combine(dir, "var", "Target.txt")).Trim());
                var var = Csv(Path.Combine(dir, "var", "var_Function.csv"));
                Assert.Equal("Heat,Area,Courtyard,Shadow,HeightRatio,All,Distance", string.Join(",", var[0]));
                Assert.Equal(102, var.Length);
                Assert.All(var.Skip(2), r => Assert.Equal(0, Num(r[6])));
                Assert.Equal(Saved(Path.Combine(dir, "set.xml")), Saved(Path.Combine(dir, "var", "var_99.xml")));
            }
        }
    }
}
