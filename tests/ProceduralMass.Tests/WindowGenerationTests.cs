using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using ProceduralMass.Mass;
using ProceduralMass.Mass.Shape;
using ProceduralMass.Utility;
using ProceduralMass.Variation;
using ProceduralMass.Variation.VariationItems;
using Xunit;
using static ProceduralMass.Tests.VariationEngineTests;

namespace ProceduralMass.Tests
{
    public class WindowGenerationTests
    {
        /// <summary>
        /// A building set file (root MassBuildings) holding the one building of the saved file.
        /// </summary>
        private static string Set(string file, string name)
        {
            var part = new XmlDocument();
            part.Load(file);
            var doc = new XmlDocument();
            doc.AppendChild(doc.CreateElement("MassBuildings"));
            doc.DocumentElement.AppendChild(doc.ImportNode(part.DocumentElement, true));
            string path = Path.Combine(Path.GetDirectoryName(file), name);
            doc.Save(path);
            return path;
        }

        private static List<MassBuilding> LoadSet(string file)
        {
            var doc = new XmlDocument();
            doc.Load(file);
            return doc.DocumentElement.ChildNodes.Cast<XmlNode>().Select(n => MassBuilding.Load(n, file)).ToList();
        }

        private static string Shapes(MassBuilding building)
        {
            return string.Join(";", building.Shapes.Select(s => string.Join(",", s.ID, s.X, s.Y, s.Scaling.X, s.Scaling.Y, s.Rotation)));
        }

        private static void Images(string dir, string name, int count, params string[] kinds)
        {
            for (int i = 0; i < count; i++)
            {
                foreach (string kind in kinds)
                {
                    using (var bmp = new Bitmap(Path.Combine(dir, string.Format("{0}_{1:00}_{2}.png", name, i, kind))))
                    {
                        Assert.True(bmp.Width > 0);
                    }
                }
            }
        }

        [Fact]
        public void RandomGeneratorsWriteImagesSeedsAndBuildingSetsOnTheParcel()
        {
            string dir = WindowGraphTests.Dir("pm_wrandgen");
            string sample = Path.Combine(dir, "sample.xml"), offset = Path.Combine(dir, "offset.xml");
            using (var w = new WindowDriver())
            {
                // Two 2 x 2 squares side by side; the parcel is their 4 x 2 outline.
                var squares = WindowGraphTests.Squares(w, 2);
                w.Click("tsbSave", sample);
                w.Click("tsbSaveParcel", Path.Combine(dir, "parcel.xml"));
                w.Click("tsbLoadParcel", Path.Combine(dir, "parcel.xml"));
                var parcel = w.Get<List<Parcel>>("parcels").Single();
                w.Get<ShapeRandomGenerator>("srg").rand = new Random(1);
                RandomGenerator.rand = new Random(2);

                // Generators 1 and 2 take the squares shifted by half a side as their sample.
                squares.Shapes[1].Y = 1;
                w.Click("tsbSave", offset);

                // 1: two squares of the sample's size, the second set against a side of the first.
                w.Click("tsbRandGene", Path.Combine(dir, "gene.xml"));
                Images(dir, "gene", 100, "Line", "Fill", "3D");
                var b = w.Get<MassBuilding>("building");
                Assert.All(b.Shapes, s => Assert.Equal(new[] { 2f, 2f }, new[] { s.Scaling.X, s.Scaling.Y }));
                float dx = Math.Abs(b.Shapes[1].X - b.Shapes[0].X), dy = Math.Abs(b.Shapes[1].Y - b.Shapes[0].Y);
                Assert.True(Math.Abs(dx - 2) < 1e-4 && dy <= 1 || Math.Abs(dy - 2) < 1e-4 && dx <= 1);
                var canvas = w.Get<ProceduralMass.UI.PaintCanvas>("pcMass");
                Point inside = WindowDriver.Pixel(canvas, b.Shapes[0].X + 0.5f, b.Shapes[0].Y + 0.5f);
                using (var line = new Bitmap(Path.Combine(dir, "gene_99_Line.png")))
                using (var fill = new Bitmap(Path.Combine(dir, "gene_99_Fill.png")))
                {
                    Assert.NotEqual(line.GetPixel(inside.X, inside.Y).ToArgb(), fill.GetPixel(inside.X, inside.Y).ToArgb());
                }

                // 2: the last of the 100 annealed buildings is rebuilt from its line of Seed.txt.
                w.Click("tsbOpen", offset);
                w.Click("tsbRand2Gene", Path.Combine(dir, "gene2.xml"));
                Assert.Matches(@"^[1-9]\d*\t[1-9]\d*$", w.Messages.Last());
                string[] seeds = File.ReadAllLines(Path.Combine(dir, "Seed.txt"));
                Assert.Equal(100, seeds.Length);
                string[] last = seeds[99].Split('\t');
                Assert.Equal("99:", last[0]);
                var srg = new ShapeRandomGenerator { SnapingThreshold = 0 };
                srg.SetSample(LoadSet(Set(offset, "offsetSet.xml"))[0]);
                MassShape.ResetID(-1);
                srg.rand = new Random(int.Parse(last[1]));
                RandomGenerator.rand = new Random(int.Parse(last[2]));
                Assert.Equal(Shapes(srg.Generate2()), Shapes(w.Get<MassBuilding>("building")));

                // 3 and 4 make building sets on the parcels, shown with all buildings.
                w.Click("tsbAllBuildings");
                w.Click("tsbOpen", sample);
                w.Click("tsbRand3Gene", Path.Combine(dir, "gene3.xml"));
                Images(dir, "gene3", 100, "Fill");
                for (int i = 0; i < 100; i++)
                {
                    var set = LoadSet(Path.Combine(dir, string.Format("gene3_{0:00}.xml", i)));
                    Assert.NotEmpty(set.Single().Shapes);
                    Assert.All(set.Single().Shapes, s => Assert.True(parcel.IsInside(s)));
                }
                Assert.Equal(100, File.ReadAllLines(Path.Combine(dir, "Seed.txt")).Length);

                w.Click("tsbOpen", sample);
                w.Click("tsbRand4Gene", Path.Combine(dir, "gene4.xml"));
                Images(dir, "gene4", 10, "Fill", "3D");
                Assert.Equal(10, File.ReadAllLines(Path.Combine(dir, "Seed.txt")).Length);
                var all = w.Get<List<MassBuilding>>("allBuildings");
                Assert.NotEmpty(all.Single().Shapes);
                Assert.All(all.Single().Shapes, s => Assert.True(parcel.IsInside(s)));

                // Union build on a one-square sample, then ten random values around each shape:
                // positions within 20% of its size, sizes within 80% to 120%.
                WindowGraphTests.Squares(w, 1);
                w.Messages.Clear();
                w.Click("tsbUnionBuild");
                Assert.Empty(w.Messages);   // the start satisfies its constraints
                var start = all.Single().Shapes.Select(s => new[] { s.X, s.Y, s.Scaling.X, s.Scaling.Y }).ToList();
                w.Click("tsbRandValue", Path.Combine(dir, "value.xml"));
                using (new Bitmap(Path.Combine(dir, "value_Line.png")))
                using (new Bitmap(Path.Combine(dir, "value_Fill.png")))
                {
                }
                Images(dir, "value", 10, "Line", "Fill");
                Assert.True(Enumerable.Range(0, 10).Select(i => File.ReadAllBytes(Path.Combine(dir, string.Format("value_{0:00}_Fill.png", i))))
                    .Select(Convert.ToBase64String).Distinct().Count() > 1);
                for (int i = 0; i < start.Count; i++)
                {
                    var s = all.Single().Shapes[i];
                    float[] x0 = start[i];
                    Assert.InRange(s.X, x0[0] - 0.2 * x0[2] - 1e-3, x0[0] + 0.2 * x0[2] + 1e-3);
                    Assert.InRange(s.Y, x0[1] - 0.2 * x0[3] - 1e-3, x0[1] + 0.2 * x0[3] + 1e-3);
                    Assert.InRange(s.Scaling.X, 0.8 * x0[2] - 1e-3, 1.2 * x0[2] + 1e-3);
                    Assert.InRange(s.Scaling.Y, 0.8 * x0[3] - 1e-3, 1.2 * x0[3] + 1e-3);
                    Assert.NotEqual(x0, new[] { s.X, s.Y, s.Scaling.X, s.Scaling.Y });
                }

                w.Click("tsbAllBuildings");
                w.Click("tsbShowParcel");
            }
        }
    }
}
