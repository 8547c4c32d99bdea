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
            var doc = new XmlDocument();
            doc.Load(file);
            return MassBuilding.Load(doc.DocumentElement.ChildNodes.Cast<XmlNode>().Single(), file);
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
        /// A building the annealing accepted has the sample's two rectangles, all inside the parcel,
        /// and an energy under the annealing's goal of 0.05.
        /// </summary>
        private static void AssertAnnealed(SimulatedAnnealing sa, MassBuilding building, Parcel parcel)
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
                string[] seeds = File.ReadAllLines(Path.Combine(dir, "Seed.txt"));
                Assert.Equal(100, seeds.Length);
                for (int i = 0; i < 100; i++)
                {
                    string[] parts = seeds[i].Split(':', '\t');
                    Assert.Equal(i.ToString(), parts[0]);
                    int.Parse(parts[2]);
                    int.Parse(parts[3]);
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
                w.Click("tsbAllBuildings");
                w.Click("tsbShowParcel");
                Assert.False(VisualManager.ShowAllBuildings || VisualManager.ShowParcel);
            }
        }
    }
}
