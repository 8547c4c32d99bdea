using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;
using ProceduralMass.Common;
using ProceduralMass.Mass;
using ProceduralMass.Mass.Shape;
using ProceduralMass.Variation;
using ProceduralMass.Variation.EnergyItems;
using Xunit;

namespace ProceduralMass.Tests
{
    public class WindowAnnealingTests
    {
        /// <summary>
        /// Saves a 4 x 3 parcel through the window, then makes the sample building on it: a 2 x 1
        /// and a 2 x 2 rectangle side by side, spanning x in [-2, 2].
        /// </summary>
        private static string ParcelAndSample(WindowDriver w, string dir)
        {
            var parcel = (MassRectangle)WindowGraphTests.Squares(w, 1).Shapes[0];
            parcel.X = 0;
            parcel.Size1 = 4;
            parcel.Size2 = 3;
            string file = Path.Combine(dir, "parcel.xml");
            w.Click("tsbSaveParcel", file);
            var sample = WindowGraphTests.Squares(w, 2);
            var r0 = (MassRectangle)sample.Shapes[0];
            var r1 = (MassRectangle)sample.Shapes[1];
            r0.X = -1; r0.Size2 = 1;
            r1.X = 1;
            return file;
        }

        private static MassBuilding Load(string file)
        {
            return WindowGenerationTests.LoadSet(file).Single();
        }

        /// <summary>
        /// The weighted energy of the building under the annealer's items, as Generate sums it.
        /// </summary>
        private static float Energy(SimulatedAnnealing sa, MassBuilding building, Parcel parcel)
        {
            float e = 0;
            foreach (var item in sa.Energies)
            {
                SimulatedAnnealing.SpecialOperation op;
                e += item.Calculate(building, parcel, out op, new float[4]) * item.Weight;
            }
            return e;
        }

        /// <summary>
        /// Seed.txt of a batch: one line a run, "run:" then its two seeds, tab-separated.
        /// </summary>
        internal static void AssertSeeds(string dir, int count)
        {
            string[] seeds = File.ReadAllLines(Path.Combine(dir, "Seed.txt"));
            Assert.Equal(count, seeds.Length);
            for (int i = 0; i < count; i++)
            {
                string[] parts = seeds[i].Split(':', '\t');
                Assert.Equal(i.ToString(), parts[0]);
                int.Parse(parts[2]);
                int.Parse(parts[3]);
            }
        }

        /// <summary>
        /// A building the annealing accepted has the sample's two rectangles, all inside the parcel,
        /// and an energy under the annealing's goal of 0.05.
        /// </summary>
        internal static void AssertAnnealed(SimulatedAnnealing sa, MassBuilding building, Parcel parcel)
        {
            Assert.Equal(2, building.Shapes.Count);
            Assert.All(building.Shapes, s => Assert.True(parcel.IsInside(s)));
            Assert.InRange(Energy(sa, building, parcel), 0, 0.05f);
        }

        [Fact]
        public void SimulatedAnnealingGrowsHundredBuildingsAndOneLoggedOnTheParcels()
        {
            string dir = WindowGraphTests.Dir("pm_wsa");
            using (var w = new WindowDriver())
            {
                // The one logged run, in a fresh window: it reads the parcels it is given.
                string parcelFile = ParcelAndSample(w, dir);
                // The pictures show the grown buildings in the view of all buildings.
                w.Click("tsbAllBuildings");
                w.Click("tsbSimulatedAnnealingLog", parcelFile, Path.Combine(dir, "log.xml"));
                var parcel = w.Get<List<Parcel>>("parcels").Single();
                Assert.Equal(12, parcel.Area(), 4);
                var sa = w.Get<SimulatedAnnealing>("sa");
                // The weights come from config.ini in the working directory: each of its items at 1.
                Assert.Equal(9, sa.Energies.Count);
                Assert.All(sa.Energies, item => Assert.Equal(1, item.Weight));
                var built = w.Get<List<MassBuilding>>("allBuildings").Single();
                AssertAnnealed(sa, built, parcel);
                // One "T,energy" row and one building file per accepted step; the last is the result.
                string[] rows = File.ReadAllLines(Path.Combine(dir, "log_New.csv"));
                Assert.True(rows.Length > 1);
                Assert.InRange(float.Parse(rows.Last().Split(',')[1]), 0, 0.05f);
                var last = Load(Path.Combine(dir, "log_New_" + rows.Length + ".xml"));
                Assert.Equal(built.Shapes.Select(s => s.X), last.Shapes.Select(s => s.X));
                Assert.False(File.Exists(Path.Combine(dir, "log_New_" + (rows.Length + 1) + ".xml")));
                foreach (string image in new[] { "log_TopView.png", "log_3D.png" })
                    using (var bmp = new Bitmap(Path.Combine(dir, image)))
                        Assert.True(bmp.Width > 1);
                w.Click("tsbAllBuildings");
                w.Click("tsbShowParcel");
            }
            using (var w = new WindowDriver())
            {
                string parcelFile = ParcelAndSample(w, dir);
                w.Click("tsbAllBuildings");
                w.Click("tsbSimulatedAnnealing", parcelFile, Path.Combine(dir, "run.xml"));
                var parcel = w.Get<List<Parcel>>("parcels").Single();
                var sa = w.Get<SimulatedAnnealing>("sa");
                AssertSeeds(dir, 100);
                for (int i = 0; i < 100; i++)
                {
                    string run = Path.Combine(dir, "run_" + i.ToString("00"));
                    AssertAnnealed(sa, Load(run + ".xml"), parcel);
                    Assert.True(File.Exists(run + "_TopView.png") && File.Exists(run + "_3D.png"));
                }
                // The window shows the last run.
                Assert.Equal(Load(Path.Combine(dir, "run_99.xml")).Shapes.Select(s => s.Y),
                    w.Get<List<MassBuilding>>("allBuildings").Single().Shapes.Select(s => s.Y));
                // Each top view shows its own run.
                Assert.NotEqual(File.ReadAllBytes(Path.Combine(dir, "run_00_TopView.png")), File.ReadAllBytes(Path.Combine(dir, "run_01_TopView.png")));
                using (var bmp = new Bitmap(Path.Combine(dir, "run_99_3D.png")))
                    Assert.True(bmp.Width > 1);

                // Each parcel is built to the target of its own Config: the second one aims at a
                // smaller coverage than the first one's, the sample's 6 / 12.
                var doc = new XmlDocument();
                doc.Load(parcelFile);
                doc.DocumentElement.AppendChild(doc.DocumentElement.FirstChild.Clone());
                string[] targets = { "0.5", "0.4" };
                for (int i = 0; i < 2; i++)
                    doc.DocumentElement.ChildNodes[i].AppendChild(doc.CreateElement("Config")).InnerXml =
                        "<Energy Name=\"Area\" Weight=\"1\" /><TargetArea Value=\"" + targets[i] + "\" />";
                string twoParcels = Path.Combine(dir, "parcels2.xml");
                doc.Save(twoParcels);
                w.Click("tsbSimulatedAnnealing", twoParcels, Path.Combine(dir, "two.xml"));
                Assert.Equal(0.4f, w.Get<AreaEnergyItem>("aei").Ratio);
                for (int i = 0; i < 100; i++)
                    Assert.InRange(Energy(sa, WindowGenerationTests.LoadSet(Path.Combine(dir, "two_" + i.ToString("00") + ".xml"))[1], parcel), 0, 0.05f);
                w.Click("tsbAllBuildings");
                w.Click("tsbShowParcel");
                Assert.False(VisualManager.ShowAllBuildings || VisualManager.ShowParcel);
            }
        }

        /// <summary>
        /// The time-bounded annealing as the window has it, bounded by a fifth of a second instead
        /// of the 640 s its handler sets for each of its ten trials.
        /// </summary>
        private class QuickAnnealing : SimulatedAnnealingTime
        {
            public override MassBuilding Generate(Parcel parcel)
            {
                StopTime = 200;
                return base.Generate(parcel);
            }
        }

        /// <summary>
        /// The area column of stat.csv: the weight (second toolbar parameter) times the gap between
        /// the building's coverage of the parcel and the target, the sample's coverage 6 / 12.
        /// </summary>
        private static float AreaColumn(MassBuilding building)
        {
            var union = new UnionShape { Building = building }.GetBoundaryUnion(true)[0];
            return 0.25f * Math.Abs(ProceduralMass.Utility.Geometry.Area.CalArea(union.Item1, union.Item2) / 12 - 0.5f);
        }

        [Fact]
        public void CompareGeneratesOptimisesAndTabulatesEachRun()
        {
            string dir = WindowGraphTests.Dir("pm_wcmp");
            using (var w = new WindowDriver())
            {
                string parcelFile = ParcelAndSample(w, dir);
                string sampleFile = Path.Combine(dir, "sample.xml");
                w.Click("tsbSave", sampleFile);
                // The parcel to build on carries the energy weights in its Config node.
                var doc = new XmlDocument();
                doc.Load(parcelFile);
                var config = doc.DocumentElement.FirstChild.AppendChild(doc.CreateElement("Config"));
                foreach (string name in new[] { "ShapeNumber", "BoundaryEdgeNumber", "OutlineHoleNumber", "Height", "Rotation", "Parcel", "CourtyardNumber", "Area", "Thickness" })
                {
                    var e = (XmlElement)config.AppendChild(doc.CreateElement("Energy"));
                    e.SetAttribute("Name", name);
                    e.SetAttribute("Weight", "1");
                }
                string target = Path.Combine(dir, "target.xml");
                doc.Save(target);
                var parcel = Parcel.LoadList(doc.DocumentElement)[0];
                w.Click("tsbAllBuildings");
                // One optimisation step a run: each step solves a QP in Octave (about 0.1 s), and
                // the handlers' 100 steps for 100 (or 10) runs would take some 20 minutes.
                w.Get<ConstrainedGradientOptimization>("cgo").StepCount = 1;

                w.Click("tsbCompare", parcelFile, target, sampleFile);
                Assert.Equal("Save?", w.Messages.Single());
                var sa = w.Get<SimulatedAnnealing>("sa");
                Assert.Equal(9, sa.Energies.Count);
                string[] rows = File.ReadAllLines(Path.Combine(dir, "stat.csv"));
                Assert.Equal(100, rows.Length);
                int moved = 0;
                for (int i = 0; i < 100; i++)
                {
                    float[] c = rows[i].Split(',').Select(float.Parse).ToArray();
                    Assert.Equal(10, c.Length);
                    string run = Path.Combine(dir, "sample_" + i.ToString("00"));
                    MassBuilding generated = Load(run + "_1.xml"), optimised = Load(run + "_2.xml");
                    AssertAnnealed(sa, generated, parcel);
                    if (!generated.Shapes.Select(s => s.X).SequenceEqual(optimised.Shapes.Select(s => s.X)))
                        moved++;
                    // Height, area and courtyard columns, then their total shifted by 1 and divided
                    // by 3, before and after.
                    Assert.Equal(AreaColumn(generated), c[1], 1e-3);
                    Assert.Equal(AreaColumn(optimised), c[5], 1e-3);
                    Assert.Equal((c[0] + c[1] + c[2]) / 3, c[3], 1e-4);
                    Assert.Equal((c[4] + c[5] + c[6]) / 3, c[7], 1e-4);
                    Assert.True(File.Exists(run + "_1_TopView.png") && File.Exists(run + "_2_3D.png"));
                }
                // The optimisation moves the buildings (one may already stand where its step ends).
                Assert.True(moved > 50, moved.ToString());

                w.Set("sat", new QuickAnnealing());
                w.Messages.Clear();
                w.Click("tsbCompare2", parcelFile, target, sampleFile);
                Assert.Equal("Save?", w.Messages.Single());
                var sat = w.Get<SimulatedAnnealingTime>("sat");
                rows = File.ReadAllLines(Path.Combine(dir, "stat.csv"));
                Assert.Equal(10, rows.Length);
                for (int i = 0; i < 10; i++)
                {
                    float[] c = rows[i].Split(',').Select(float.Parse).ToArray();
                    Assert.Equal(12, c.Length);
                    string run = Path.Combine(dir, "sample_" + i.ToString("00"));
                    MassBuilding generated = Load(run + "_1.xml"), optimised = Load(run + "_2.xml");
                    // The annealing energy of the building before and after optimising.
                    Assert.Equal(Energy(sat, generated, parcel), c[4], 1e-3);
                    Assert.Equal(Energy(sat, optimised, parcel), c[9], 1e-3);
                    Assert.Equal(AreaColumn(generated), c[1], 1e-3);
                    Assert.Equal(AreaColumn(optimised), c[6], 1e-3);
                    Assert.Equal((c[5] + c[6] + c[7]) / 3, c[8], 1e-4);
                    // The annealing ran for its time bound.
                    Assert.InRange(c[10], 0.2f, 5f);
                }
                Assert.Equal(Load(Path.Combine(dir, "sample_09_2.xml")).Shapes.Select(s => s.Y),
                    w.Get<List<MassBuilding>>("allBuildings").Single().Shapes.Select(s => s.Y));
                w.Click("tsbAllBuildings");
                w.Click("tsbShowParcel");
                Assert.False(VisualManager.ShowAllBuildings || VisualManager.ShowParcel);
            }
        }

        /// <summary>
        /// After a rejected step the thickness item proposes again to delete one of its earlier
        /// candidates; when none of them is left in the building, the proposal still names one of
        /// its shapes, which the annealing's delete takes by index.
        /// </summary>
        [Fact]
        public void ThicknessReProposalOfALostCandidateNamesAShapeOfTheBuilding()
        {
            var building = new MassBuilding();
            building.AddShape(MassShape.Create(MassShapeType.Rectangle), false);
            var lost = MassShape.Create(MassShapeType.Rectangle);
            lost.X = 5;
            var item = new ThicknessEnergyItem { Weight = 1, oldCands = new List<MassShape> { lost } };
            SimulatedAnnealing.SpecialOperation op;
            item.ReProposal(building, null, out op, new float[4]);
            Assert.Equal(1, op.OP);
            Assert.InRange(op.Index, 0, building.Shapes.Count - 1);
        }
    }
}
