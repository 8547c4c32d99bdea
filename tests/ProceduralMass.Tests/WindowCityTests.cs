using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using ProceduralMass.Common;
using ProceduralMass.Mass;
using ProceduralMass.Mass.Shape;
using ProceduralMass.Utility;
using ProceduralMass.Variation;
using ProceduralMass.Variation.VariationItems;
using Xunit;

namespace ProceduralMass.Tests
{
    /// <summary>
    /// The city pipelines (create city passes 1, 0 and 2, variants 1.2 and high-rise, time lapse) on
    /// small parcels and a sample of two rectangles. Their optimisation runs 100 steps per set, ten
    /// sets, each step a QP solved by Octave; the step weights of heat, area and courtyard
    /// (tstbParam1-3) are set to 0, so that only the terms they leave (the variants' height ratio)
    /// call the solver.
    /// </summary>
    public class WindowCityTests
    {
        private static void Rect(MassShape shape, float x0, float y0, float x1, float y1, int floors)
        {
            var r = (MassRectangle)shape;
            r.X = (x0 + x1) / 2;
            r.Y = (y0 + y1) / 2;
            r.Size1 = x1 - x0;
            r.Size2 = y1 - y0;
            r.Floors = floors;
            r.Height = floors;
        }

        /// <summary>
        /// Saves the parcel [x0, x0 + width] x [0, depth] through the window: Save Parcel writes the
        /// outline of the building.
        /// </summary>
        private static string SaveParcel(WindowDriver w, string file, float x0, float width = 6, float depth = 4)
        {
            w.Click("tsbNew");
            w.Click("tsmiAddRectangle");
            Rect(w.Get<MassBuilding>("building").Shapes[0], x0, 0, x0 + width, depth, 1);
            w.Click("tsbSaveParcel", file);
            return file;
        }

        /// <summary>
        /// Saves the sample set through the window: one L of a wing of 3 floors and a 1 x 1 block of
        /// the given floors on it. By default the wing is 4 x 1 and the L covers 5 of the 24 of the
        /// parcel at 0.
        /// </summary>
        private static string SaveSample(WindowDriver w, string file, int floors, float x0 = 1, float y0 = 1, float length = 4)
        {
            w.Click("tsbNew");
            w.Click("tsmiAddRectangle");
            w.Click("tsmiAddRectangle");
            var building = w.Get<MassBuilding>("building");
            Rect(building.Shapes[0], x0, y0, x0 + length, y0 + 1, 3);
            Rect(building.Shapes[1], x0, y0 + 1, x0 + 1, y0 + 2, floors);
            var all = w.Get<List<MassBuilding>>("allBuildings");
            all.Clear();
            all.Add(building);
            w.Click("tsbSaveAllBuildings", file);
            return file;
        }

        /// <summary>
        /// The parcels of the files in one file, each with a Config of the named energies at weight
        /// 1, as the user writes a parcel's Config by hand.
        /// </summary>
        private static string WithConfig(string file, string[] parcelFiles, params string[] energies)
        {
            var doc = new XmlDocument();
            doc.AppendChild(doc.CreateElement("Parcels"));
            foreach (string parcelFile in parcelFiles)
            {
                var part = new XmlDocument();
                part.Load(parcelFile);
                XmlNode parcel = doc.DocumentElement.AppendChild(doc.ImportNode(part.DocumentElement.FirstChild, true));
                XmlNode config = parcel.AppendChild(doc.CreateElement("Config"));
                foreach (string name in energies)
                {
                    var energy = (XmlElement)config.AppendChild(doc.CreateElement("Energy"));
                    energy.SetAttribute("Name", name);
                    energy.SetAttribute("Weight", "1");
                }
            }
            doc.Save(file);
            return file;
        }

        private static void Params(WindowDriver w, string value)
        {
            foreach (var box in new[] { "tstbParam1", "tstbParam2", "tstbParam3" })
                w.Get<ToolStripTextBox>(box).Text = value;
        }

        private static void AssertSame(MassBuilding expected, MassBuilding actual)
        {
            Func<MassBuilding, string> text = b => string.Join(";", b.Shapes.Cast<MassRectangle>().Select(r => string.Join(",", r.X, r.Y, r.Size1, r.Size2, r.Floors)));
            Assert.Equal(text(expected), text(actual));
        }

        /// <summary>
        /// The optimisation log: a header of the given columns for the one building, the row of the
        /// start and one row per step.
        /// </summary>
        private static void AssertFunction(string file, string columns)
        {
            string[] rows = File.ReadAllLines(file);
            Assert.Equal(columns, rows[0]);
            Assert.Equal(101, rows.Length - 1);
            Assert.All(rows.Skip(1), r => Assert.Equal(columns.Split(',').Length, r.Split(',').Select(float.Parse).Count()));
        }

        [Fact]
        public void CreateCityGeneratesOnTheParcelsTakesTheTargetsAndOptimisesTenSets()
        {
            string dir = WindowGraphTests.Dir("pm_wcity");
            using (var w = new WindowDriver())
            {
                string parcelFile = SaveParcel(w, Path.Combine(dir, "parcel.xml"), 0);
                string sample = SaveSample(w, Path.Combine(dir, "city.xml"), 3);
                w.Click("tsbAllBuildings");
                // Base parcels, target parcels, base buildings; no config in the parcels, so the
                // weights come from config.ini in the working directory.
                w.Click("tsbCreateCity", parcelFile, parcelFile, sample);
                var parcel = w.Get<List<Parcel>>("parcels").Single();
                Assert.Equal(24, parcel.Area(), 4);
                Assert.Equal("start", File.ReadAllText(Path.Combine(dir, "start.txt")));
                Assert.Equal(new[] { "0:\t1458792478\t44265588" }, File.ReadAllLines(Path.Combine(dir, "Seed.txt")));
                Assert.Contains(File.ReadAllLines(Path.Combine(dir, "time.txt")), l => l.StartsWith("All:"));
                var built = WindowGenerationTests.LoadSet(Path.Combine(dir, "city_00_1.xml")).Single();
                WindowAnnealingTests.AssertAnnealed(w.Get<SimulatedAnnealing>("sa"), built, parcel);
                AssertSame(built, w.Get<List<MassBuilding>>("allBuildings").Single());
                Assert.True(File.Exists(Path.Combine(dir, "city_00_1_TopView.png")) && File.Exists(Path.Combine(dir, "city_00_1_3D.png")));
                // The targets of the sample: 5 of 24 covered, wings 1 thick (range widened by 20 %).
                Action targets = () =>
                {
                    Assert.Equal(5f / 24, w.Get<float[]>("areaRatios").Single(), 4);
                    Assert.Equal(0.8f, w.Get<float[]>("thicknessMin").Single(), 4);
                    Assert.Equal(1.2f, w.Get<float[]>("thicknessMax").Single(), 4);
                };
                targets();

                // Inputs only: the same targets, without generating.
                foreach (var field in new[] { "areaRatios", "thicknessMin", "thicknessMax" })
                    w.Set(field, null);
                w.Click("tsbCreateCity0", parcelFile, parcelFile, sample);
                targets();

                // The first pass wrote the set _00_1 alone, and the second pass takes that one.
                Params(w, "0");
                w.Click("tsbCreateCity2");
                AssertSame(built, WindowGenerationTests.LoadSet(Path.Combine(dir, "city_00_2.xml")).Single());
                Assert.False(File.Exists(Path.Combine(dir, "city_01_2.xml")));

                // The second pass optimises the sets _00_1 to _09_1; the first pass wrote _00_1.
                for (int i = 1; i < 10; i++)
                    File.Copy(Path.Combine(dir, "city_00_1.xml"), Path.Combine(dir, "city_0" + i + "_1.xml"));
                Params(w, "0");
                w.Click("tsbCreateCity2");
                Assert.Equal("start2", File.ReadAllText(Path.Combine(dir, "start2.txt")));
                for (int i = 0; i < 10; i++)
                {
                    string set = Path.Combine(dir, "city_" + i.ToString("00"));
                    AssertSame(built, WindowGenerationTests.LoadSet(set + "_2.xml").Single());
                    AssertFunction(set + "_Function.csv", "Heat_B0,Area_B0,Courtyard_B0,Overall_B0");
                    Assert.True(File.Exists(set + "_2_TopView.png") && File.Exists(set + "_2_3D.png"));
                }
                // Each step took the building's targets.
                Assert.Equal(5f / 24, w.Get<AreaItem>("ai").TargetRatio, 4);
                Assert.Equal(0.8f, w.Get<ThicknessItem>("ti").ThicknessMin, 4);
                Assert.Equal(1.2f, w.Get<ThicknessItem>("ti").ThicknessMax, 4);
                w.Click("tsbAllBuildings");
                w.Click("tsbShowParcel");
                Assert.False(VisualManager.ShowAllBuildings || VisualManager.ShowParcel);
            }
        }

        [Fact]
        public void CreateCityVariantsGenerateAndOptimiseTenSetsFromTheSamples()
        {
            foreach (bool high in new[] { false, true })
            {
                string dir = WindowGraphTests.Dir("pm_wcity" + (high ? "High" : "12"));
                using (var w = new WindowDriver())
                {
                    string parcelFile = SaveParcel(w, Path.Combine(dir, "parcel.xml"), 0);
                    // The high-rise sample has a tower of 12 floors on its 1 x 1 block.
                    string sample = SaveSample(w, Path.Combine(dir, "city.xml"), high ? 12 : 3);
                    Params(w, "0");
                    var sa = w.Get<SimulatedAnnealing>(high ? "saHigh" : "sa");
                    sa.rand = new Random(1);
                    RandomGenerator.rand = new Random(2);
                    w.Click("tsbAllBuildings");
                    // Sample parcels (with the energies to use), parcels to build on, sample buildings.
                    string samples = WithConfig(Path.Combine(dir, "samples.xml"), new[] { parcelFile }, "ShapeNumber", "Parcel", "Area", "Thickness", "HeightRatio");
                    w.Click(high ? "tsbCreateCityHigh" : "tsbCreateCity12", samples, parcelFile, sample);
                    var parcel = w.Get<List<Parcel>>("parcels").Single();
                    WindowAnnealingTests.AssertSeeds(dir, 10);
                    for (int i = 0; i < 10; i++)
                    {
                        string set = Path.Combine(dir, "city_" + i.ToString("00"));
                        Assert.Equal(new[] { "0" }, File.ReadAllLines(set + "_Idx.txt"));
                        var built = WindowGenerationTests.LoadSet(set + "_1.xml").Single();
                        WindowAnnealingTests.AssertAnnealed(sa, built, parcel);
                        if (high)
                            Assert.Equal(1, built.Shapes.Count(s => s.Floors > 10));
                        // The height ratio keeps its weight, so the steps still bring it to 0 where
                        // it is not, inside the parcel.
                        var optimised = WindowGenerationTests.LoadSet(set + "_2.xml").Single();
                        Assert.Equal(2, optimised.Shapes.Count);
                        Assert.All(optimised.Shapes, s => Assert.True(parcel.IsInside(s)));
                        AssertFunction(set + "_Function.csv", "Heat_B0,Area_B0,Courtyard_B0,Shadow_B0,HeightRatio_B0,Overall_B0");
                        Assert.InRange(float.Parse(File.ReadAllLines(set + "_Function.csv").Last().Split(',')[4]), -1e-3f, 1e-3f);
                        foreach (var image in new[] { "_1_TopView.png", "_1_3D.png", "_2_TopView.png", "_2_3D.png" })
                            Assert.True(File.Exists(set + image));
                    }
                    Assert.NotEqual(File.ReadAllBytes(Path.Combine(dir, "city_00_1_TopView.png")), File.ReadAllBytes(Path.Combine(dir, "city_01_1_TopView.png")));
                    // Each step took the targets of the sample: coverage 5 of 24 (the tower 1 of 24),
                    // wings 1 thick, and the height over the width of the tallest part, all with 20 %
                    // allowance (3 x 12 / (4 x 5) for the L, 9 x 4 / (4 x 1) for the tower above it).
                    if (high)
                    {
                        Assert.Equal(5f / 24, w.Get<AreaItemHigh>("aiHigh").TargetBaseRatio, 4);
                        Assert.Equal(1f / 24, w.Get<AreaItemHigh>("aiHigh").TargetTowerRatio, 4);
                    }
                    else
                    {
                        Assert.Equal(5f / 24, w.Get<AreaItem>("ai").TargetRatio, 4);
                    }
                    Assert.Equal(0.8f, w.Get<ThicknessItem>("ti").ThicknessMin, 4);
                    Assert.Equal(1.2f, w.Get<ThicknessItem>("ti").ThicknessMax, 4);
                    Assert.Equal(high ? 10.8f : 2.16f, w.Get<HeightRatioItem>("hri").Ratio, 4);
                    w.Click("tsbAllBuildings");
                    w.Click("tsbShowParcel");
                    Assert.False(VisualManager.ShowAllBuildings || VisualManager.ShowParcel);
                }
            }
        }

        /// <summary>
        /// The stretch [lowest y, highest y] of the line x = 2 that sides of the building lie on, or
        /// null.
        /// </summary>
        private static Tuple<float, float> OnSharedEdge(MassBuilding building)
        {
            var ys = building.Shapes.SelectMany(s => s.GetLines())
                .Where(l => Math.Abs(l.Point1.X - 2) < 1e-3 && Math.Abs(l.Point2.X - 2) < 1e-3)
                .SelectMany(l => new[] { l.Point1.Y, l.Point2.Y }).ToList();
            return ys.Count == 0 ? null : Tuple.Create(ys.Min(), ys.Max());
        }

        [Fact]
        public void TimeLapseBuildsTheParcelsOneByOneEachMeetingItsBuiltNeighbour()
        {
            string dir = WindowGraphTests.Dir("pm_wcityLapse");
            using (var w = new WindowDriver())
            {
                // Two parcels side by side, [0, 2] and [2, 4] x [0, 2], put in one file with the
                // energies each is to be built with (the user writes a parcel's Config by hand).
                string orientation = SaveParcel(w, Path.Combine(dir, "parcel.xml"), 0, 2, 2);
                string lots = WithConfig(Path.Combine(dir, "lots.xml"), new[] { orientation, SaveParcel(w, Path.Combine(dir, "parcel2.xml"), 2, 2, 2) },
                    "ShapeNumber", "Parcel", "Neighbor");
                // An L of a 2 x 1 wing and a 1 x 1 block on the first parcel.
                string sample = SaveSample(w, Path.Combine(dir, "city.xml"), 3, 0, 0, 2);
                Params(w, "0");
                var sa = w.Get<SimulatedAnnealing>("sa");
                sa.rand = new Random(27);
                RandomGenerator.rand = new Random(28);
                w.Click("tsbAllBuildings");
                // Orientation sample, parcels, sample buildings.
                w.Click("tsbTimeLapes", orientation, lots, sample);
                var parcels = w.Get<List<Parcel>>("parcels");
                Assert.Equal(10, File.ReadAllLines(Path.Combine(dir, "Seed.txt")).Length);
                bool lastMet = false;
                for (int c = 0; c < 10; c++)
                {
                    string round = Path.Combine(dir, "city_" + c.ToString("00"));
                    // After the first step one parcel is built, the other still empty.
                    var first = WindowGenerationTests.LoadSet(round + "_00_1.xml");
                    int ip = first.FindIndex(b => b.Shapes.Count > 0);
                    Assert.Equal(0, first[1 - ip].Shapes.Count);
                    var both = WindowGenerationTests.LoadSet(round + "_01_1.xml");
                    AssertSame(first[ip], both[ip]);
                    for (int i = 0; i < 2; i++)
                    {
                        Assert.Equal(2, both[i].Shapes.Count);
                        Assert.All(both[i].Shapes, s => Assert.True(parcels[i].IsInside(s)));
                        // Step i, before and after its optimisation.
                        string step = round + "_0" + i;
                        var before = WindowGenerationTests.LoadSet(step + "_1.xml");
                        var after = WindowGenerationTests.LoadSet(step + "_2.xml");
                        for (int k = 0; k < 2; k++)
                            AssertSame(before[k], after[k]);
                        AssertFunction(step + "_Function.csv", "Heat_B,Area_B,Courtyard_B,Overall_B");
                        foreach (var image in new[] { "_1_TopView.png", "_1_3D.png", "_2_TopView.png", "_2_3D.png" })
                            Assert.True(File.Exists(step + image));
                    }
                    // The second building continues the first along their shared side.
                    var shared = OnSharedEdge(both[ip]);
                    if (shared != null)
                    {
                        // (within the neighbour item's tolerance, NumericThreshold of the edge's length 2)
                        var next = OnSharedEdge(both[1 - ip]);
                        Assert.NotNull(next);
                        Assert.InRange(next.Item1, shared.Item1 - 2.5e-4f, shared.Item1 + 2.5e-4f);
                        Assert.InRange(next.Item2, shared.Item2 - 2.5e-4f, shared.Item2 + 2.5e-4f);
                        if (c == 9)
                        {
                            lastMet = true;
                            // The second parcel's edge x = 2 runs from y = 2 down to y = 0.
                            var range = parcels[1 - ip].NeighborPos.Values.Single();
                            Assert.Equal(1 - shared.Item2 / 2, range.Item1, 4);
                            Assert.Equal(1 - shared.Item1 / 2, range.Item2, 4);
                        }
                    }
                }
                // In the last round the first building reached the shared side.
                Assert.True(lastMet);
                w.Click("tsbAllBuildings");
                w.Click("tsbShowParcel");
                Assert.False(VisualManager.ShowAllBuildings || VisualManager.ShowParcel);
            }
        }
    }
}
