/*
 * Drives the main window through WindowDriver to test the building generators, the search for a
 * new variation, the corner tool and the random variation. Each window test writes into an emptied
 * temporary folder and then reads back what the handlers wrote there: images, Seed.txt and
 * building sets. Helpers wrap one saved building into a MassBuildings set file, load such sets,
 * flatten a building's shapes into a string for comparison, and open numbered PNGs. The random
 * generators are seeded before clicking, so a run logged in Seed.txt can be rebuilt outside the
 * window and compared shape by shape. The random variation test builds its optimization items in
 * code instead of clicking.
 */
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
            // ImportNode with deep set to true copies the whole saved building into the new
            // document. Appending the other document's element directly would throw, because that
            // element belongs to a different owner document.
            doc.DocumentElement.AppendChild(doc.ImportNode(part.DocumentElement, true));
            // The set is written beside the source file under the given name. Its path is returned
            // so a caller can pass it straight to a load button.
            string path = Path.Combine(Path.GetDirectoryName(file), name);
            doc.Save(path);
            return path;
        }

        /// <summary>
        /// Each child element of the root becomes one building, in document order, and the file
        /// path is passed on to MassBuilding.Load. A root with no children gives an empty list.
        /// </summary>
        internal static List<MassBuilding> LoadSet(string file)
        {
            var doc = new XmlDocument();
            doc.Load(file);
            return doc.DocumentElement.ChildNodes.Cast<XmlNode>().Select(n => MassBuilding.Load(n, file)).ToList();
        }

        /// <summary>
        /// Shapes are joined with semicolons and their fields with commas, in list order. Two
        /// buildings therefore compare equal only when every shape matches in ID, position, scaling
        /// and rotation, written in the default float form. For example, shape 0 at (0, 0), scaled
        /// 2 by 2 with no rotation, gives "0,0,0,2,2,0".
        /// </summary>
        private static string Shapes(MassBuilding building)
        {
            return string.Join(";", building.Shapes.Select(s => string.Join(",", s.ID, s.X, s.Y, s.Scaling.X, s.Scaling.Y, s.Rotation)));
        }

        /// <summary>
        /// The file name carries a two-digit index, so name "gene", index 7 and kind "3D" open
        /// gene_07_3D.png. A missing or unreadable file throws in the Bitmap constructor and fails
        /// the test. The using block releases the file after the check.
        /// </summary>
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
                // sample.xml is saved while the two squares are still aligned. The parcel saved
                // from this building is then loaded back, and Single requires that exactly one
                // parcel results.
                w.Click("tsbSave", sample);
                w.Click("tsbSaveParcel", Path.Combine(dir, "parcel.xml"));
                w.Click("tsbLoadParcel", Path.Combine(dir, "parcel.xml"));
                var parcel = w.Get<List<Parcel>>("parcels").Single();
                // The generator's own rand and the static RandomGenerator.rand both get fixed
                // seeds, so this run is repeatable.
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
                // For 2 x 2 squares, centres exactly 2 apart on one axis mean the sides touch. An
                // offset of at most 1 on the other axis means the touching sides share a stretch
                // at least 1 long.
                float dx = Math.Abs(b.Shapes[1].X - b.Shapes[0].X), dy = Math.Abs(b.Shapes[1].Y - b.Shapes[0].Y);
                Assert.True(Math.Abs(dx - 2) < 1e-4 && dy <= 1 || Math.Abs(dy - 2) < 1e-4 && dx <= 1);
                var canvas = w.Get<ProceduralMass.UI.PaintCanvas>("pcMass");
                // Points inside the first square (a parcel or grid line may cross one of them).
                var inside = new[] { -0.3f, 0.3f }.SelectMany(ox => new[] { -0.3f, 0.3f }
                    .Select(oy => WindowDriver.Pixel(canvas, b.Shapes[0].X + ox, b.Shapes[0].Y + oy))).ToArray();
                // The test looks up b's position in image 99, so it relies on the window holding
                // the last generated building after the run. At least one inner point must differ
                // between the Line and Fill images, which shows that the fill colours the inside.
                using (var line = new Bitmap(Path.Combine(dir, "gene_99_Line.png")))
                using (var fill = new Bitmap(Path.Combine(dir, "gene_99_Fill.png")))
                {
                    Assert.Contains(inside, p => line.GetPixel(p.X, p.Y).ToArgb() != fill.GetPixel(p.X, p.Y).ToArgb());
                }

                // 2: the last of the 100 annealed buildings is rebuilt from its line of Seed.txt.
                w.Click("tsbOpen", offset);
                w.Click("tsbRand2Gene", Path.Combine(dir, "gene2.xml"));
                // The last message must be two positive integers separated by a tab.
                Assert.Matches(@"^[1-9]\d*\t[1-9]\d*$", w.Messages.Last());
                string[] seeds = File.ReadAllLines(Path.Combine(dir, "Seed.txt"));
                Assert.Equal(100, seeds.Length);
                // Each line of Seed.txt holds an index with a colon, then two seeds. The first
                // seed reseeds the shape generator and the second reseeds the static
                // RandomGenerator, in that order.
                string[] last = seeds[99].Split('\t');
                Assert.Equal("99:", last[0]);
                var srg = new ShapeRandomGenerator { SnapingThreshold = 0 };
                // SetSample is given a building loaded from a set file, because LoadSet expects a
                // MassBuildings root, while offset.xml holds a single building as its root.
                srg.SetSample(LoadSet(Set(offset, "offsetSet.xml"))[0]);
                // IDs are reset because the comparison string includes each shape's ID.
                MassShape.ResetID(-1);
                srg.rand = new Random(int.Parse(last[1]));
                RandomGenerator.rand = new Random(int.Parse(last[2]));
                Assert.Equal(Shapes(srg.Generate2()), Shapes(w.Get<MassBuilding>("building")));

                // 3 and 4 make building sets on the parcels, shown with all buildings.
                w.Click("tsbAllBuildings");
                w.Click("tsbOpen", sample);
                w.Click("tsbRand3Gene", Path.Combine(dir, "gene3.xml"));
                Images(dir, "gene3", 100, "Fill");
                // Each of the 100 set files must hold exactly one building with at least one
                // shape, and every shape must lie inside the parcel loaded earlier.
                for (int i = 0; i < 100; i++)
                {
                    var set = LoadSet(Path.Combine(dir, string.Format("gene3_{0:00}.xml", i)));
                    Assert.NotEmpty(set.Single().Shapes);
                    Assert.All(set.Single().Shapes, s => Assert.True(parcel.IsInside(s)));
                }
                // Generator 3 rewrites Seed.txt, so it again has 100 lines, one per run.
                Assert.Equal(100, File.ReadAllLines(Path.Combine(dir, "Seed.txt")).Length);

                w.Click("tsbOpen", sample);
                w.Click("tsbRand4Gene", Path.Combine(dir, "gene4.xml"));
                Images(dir, "gene4", 10, "Fill", "3D");
                Assert.Equal(10, File.ReadAllLines(Path.Combine(dir, "Seed.txt")).Length);
                // This list is fetched once and read again after the union build and the random
                // values. That relies on the window keeping the same list instance.
                var all = w.Get<List<MassBuilding>>("allBuildings");
                Assert.NotEmpty(all.Single().Shapes);
                Assert.All(all.Single().Shapes, s => Assert.True(parcel.IsInside(s)));

                // Union build on a one-square sample, then ten random values around each shape:
                // positions within 20% of its size, sizes within 80% to 120%.
                WindowGraphTests.Squares(w, 1);
                w.Messages.Clear();
                w.Click("tsbUnionBuild");
                Assert.Empty(w.Messages);   // the start satisfies its constraints
                // Each shape's X, Y, width and height are copied into new arrays before
                // tsbRandValue changes the shapes in place.
                var start = all.Single().Shapes.Select(s => new[] { s.X, s.Y, s.Scaling.X, s.Scaling.Y }).ToList();
                w.Click("tsbRandValue", Path.Combine(dir, "value.xml"));
                Images(dir, "value", 10, "Line", "Fill");
                Assert.True(File.Exists(Path.Combine(dir, "value_Line.png")));
                // The unnumbered fill image and the ten numbered ones are compared by content.
                // More than one distinct image means that at least one random value changed the
                // drawing.
                var fills = new[] { "value_Fill.png" }.Concat(Enumerable.Range(0, 10).Select(i => string.Format("value_{0:00}_Fill.png", i)));
                Assert.True(fills.Select(f => Convert.ToBase64String(File.ReadAllBytes(Path.Combine(dir, f)))).Distinct().Count() > 1);
                for (int i = 0; i < start.Count; i++)
                {
                    var s = all.Single().Shapes[i];
                    float[] x0 = start[i];
                    // The bounds scale with the starting size. For a shape at X 0 with width 2, X
                    // must stay within -0.4 to 0.4 and the width within 1.6 to 2.4, each with 1e-3
                    // slack.
                    Assert.InRange(s.X, x0[0] - 0.2 * x0[2] - 1e-3, x0[0] + 0.2 * x0[2] + 1e-3);
                    Assert.InRange(s.Y, x0[1] - 0.2 * x0[3] - 1e-3, x0[1] + 0.2 * x0[3] + 1e-3);
                    Assert.InRange(s.Scaling.X, 0.8 * x0[2] - 1e-3, 1.2 * x0[2] + 1e-3);
                    Assert.InRange(s.Scaling.Y, 0.8 * x0[3] - 1e-3, 1.2 * x0[3] + 1e-3);
                    // xUnit compares the two arrays element by element, so the check fails only
                    // when all four values are unchanged.
                    Assert.NotEqual(x0, new[] { s.X, s.Y, s.Scaling.X, s.Scaling.Y });
                }

                w.Click("tsbAllBuildings");
                w.Click("tsbShowParcel");
            }
        }

        [Fact]
        public void NewVariationBlendsTheVariantsToReachTheGoal()
        {
            string dir = WindowGraphTests.Dir("pm_wnewvar");
            using (var w = new WindowDriver())
            {
                // Two 1 x 1 squares; variant a widens square 0 to the right by 1, variant b moves
                // it right by 1. The goal puts its right side (line 1) at 1, half way.
                var b = WindowGraphTests.Squares(w, 2);
                foreach (MassRectangle r in b.Shapes)
                {
                    // Squares places square i at X = 2i. With sides of 1, square 0 spans -0.5 to
                    // 0.5 and square 1 spans 1.5 to 2.5, so the two no longer touch.
                    r.Size1 = r.Size2 = 1;
                }
                w.Click("tsbSave", Path.Combine(dir, "original.xml"));
                w.Click("tsbLoadAllBuildings", Set(Path.Combine(dir, "original.xml"), "set.xml"));
                var square = (MassRectangle)b.Shapes[0];
                // Variant a spans -0.5 to 1.5 (width 2, centre 0.5). Variant b keeps width 1 but
                // is centred at 1, spanning 0.5 to 1.5. Both differ from the original only in
                // square 0.
                square.Size1 = 2;
                square.X = 0.5f;
                w.Click("tsbSave", Path.Combine(dir, "a0.xml"));
                square.Size1 = 1;
                square.X = 1;
                w.Click("tsbSave", Path.Combine(dir, "b0.xml"));
                File.WriteAllText(Path.Combine(dir, "goal.txt"), "0\t1\t1\n");
                // Both set paths are passed in quotes and separated by a space, as one string.
                w.Click("tsbFindNewVariation", "\"" + Set(Path.Combine(dir, "a0.xml"), "a.xml") + "\" \"" + Set(Path.Combine(dir, "b0.xml"), "b.xml") + "\"");

                // The smallest weights reaching the goal are 1/4 each.
                Assert.Equal(1, w.Get<VariationInterpolation>("varInter").Flag);
                var result = w.Get<List<MassBuilding>>("allBuildings").Single();
                // With weights 1/4 each, X = 0 + 0.25 * 0.5 + 0.25 * 1 = 0.375 and width = 1 +
                // 0.25 * 1 + 0 = 1.25. The right side is then 0.375 + 0.625 = 1, the goal.
                Assert.Equal(0.375, result.Shapes[0].X, 3);
                Assert.Equal(1.25, result.Shapes[0].Scaling.X, 3);
                // Neither variant changes square 1, so it keeps X 2 and width 1.
                Assert.Equal(new[] { 2f, 1f }, new[] { result.Shapes[1].X, result.Shapes[1].Scaling.X });
                w.Click("tsbAllBuildings");
            }
        }

        /// <summary>
        /// The random variation button tries 10,000,000 directions (0.07 to 0.3 ms each on two
        /// squares, 12 to 60 minutes), so its variation is run here as the handler sets it up, on
        /// a few hundred tries.
        /// </summary>
        [Fact]
        public void RandomVariationKeepsStepsOfTheGivenLengthWithinConstraintsAndTarget()
        {
            var parcel = RectParcel(6, 4);
            var b = Building(Rect(1, 1, 2, 2, 1), Rect(3, 1, 4, 2, 1));
            var hi = new HeatItem { Building = b };
            hi.PrepareExpression();
            // ParcelArea 24 matches the 6 x 4 parcel made above.
            var ai = new AreaItem { Building = b, ParcelArea = 24, TargetRatio = 0.6f, BaseOnly = true, Weight = 0.25f };
            ai.GenerateExpression();
            ai.GenerateGradient();
            ai.GenerateHessian();
            var ti = new ThicknessItem { Building = b, IsHardConstraint = true, ThicknessMin = 0.3f, ThicknessMax = 1.5f };
            ti.GenerateExpression();
            var cgo = new ConstrainedGradientOptimization { Buildings = new List<MassBuilding> { b }, Parcels = new List<Parcel> { parcel } };
            cgo.Items.Add(hi);
            cgo.Items.Add(ai);
            cgo.Items.Add(ti);
            // The QP is built once from the starting building and parcel, and each variant is then
            // tested against it.
            var qp = cgo.GenerateQP(b, parcel);
            var rv = new RandomVariation { Optimization = cgo, TargetEnergy = 0.5f, MinLength = 1.5, MaxLength = 2.6 };
            double[] x0 = rv.GetX();

            // Generate must leave the building at its start, so the current x after the run equals
            // the snapshot x0.
            var result = rv.Generate(300);
            Assert.NotEmpty(result);
            Assert.Equal(x0, rv.GetX());
            foreach (var variant in result)
            {
                // x is rebuilt in X, Y, Size1, Size2 order per rectangle, so the distance check
                // relies on GetX using the same order. The Euclidean step length must lie between
                // MinLength and MaxLength.
                double[] x = variant.Shapes.Cast<MassRectangle>().SelectMany(r => new double[] { r.X, r.Y, r.Size1, r.Size2 }).ToArray();
                Assert.InRange(Math.Sqrt(x.Zip(x0, (p, q) => (p - q) * (p - q)).Sum()), 1.5 - 1e-4, 2.6 + 1e-4);
                Assert.True(qp.TestSatisfy(x));
                // Each variant is applied so that the total energy can be measured. After the loop
                // the building is left at the last variant.
                rv.Apply(x);
                Assert.True(cgo.CalCurrentTotalEnergy() <= 0.5f);
            }
        }

        [Fact]
        public void CornerFillsTheSlantedParcelCornerAndSnapAllRebuildsIt()
        {
            string dir = WindowGraphTests.Dir("pm_wcorner");
            // The parcel's edge from (10, 0) to (5, 8.660254) is 10 long and meets the bottom edge
            // at 60 degrees. Only the first two vertices are marked as street.
            File.WriteAllText(Path.Combine(dir, "parcel.xml"), "<Parcels><Parcel><Vertex X=\"0\" Y=\"0\" IsStreet=\"true\"/><Vertex X=\"10\" Y=\"0\" IsStreet=\"true\"/>" +
                "<Vertex X=\"5\" Y=\"8.660254\" IsStreet=\"false\"/><Vertex X=\"0\" Y=\"8.660254\" IsStreet=\"false\"/></Parcel></Parcels>");
            using (var w = new WindowDriver())
            {
                // A 4 x 1 wing on the bottom edge ending 1.5 before the 60 degree corner at (10, 0),
                // and one on the slanted edge starting 1.5 after it.
                var b = WindowGraphTests.Squares(w, 2);
                // (ux, uy) is the unit direction of the slanted edge, leaving the corner at (10,
                // 0).
                double ux = -0.5, uy = Math.Sqrt(3) / 2;
                var bottom = (MassRectangle)b.Shapes[0];
                var slanted = (MassRectangle)b.Shapes[1];
                bottom.Size1 = slanted.Size1 = 4;
                bottom.Size2 = slanted.Size2 = 1;
                bottom.X = 6.5f;
                bottom.Y = 0.5f;
                slanted.Rotation = (float)(2 * Math.PI / 3);
                // The centre lies 3.5 along the edge (a gap of 1.5 plus half the length of 4),
                // then 0.5 along (-uy, ux). That vector points into the parcel, so the wing's
                // outer long side lies on the edge.
                slanted.X = (float)(10 + 3.5 * ux - 0.5 * uy);
                slanted.Y = (float)(3.5 * uy + 0.5 * ux);
                w.Click("tsbSave", Path.Combine(dir, "wings.xml"));
                bottom.Y = 0.55f;   // 0.05 off the bottom edge
                w.Click("tsbSave", Path.Combine(dir, "off.xml"));
                w.Click("tsbLoadParcel", Path.Combine(dir, "parcel.xml"));
                var all = w.Get<List<MassBuilding>>("allBuildings");

                Action<MassBuilding> corner = building =>
                {
                    var c = Assert.IsType<MassCorner>(building.Shapes[2]);
                    Assert.Equal(3, building.Shapes.Count);
                    // The corner runs from the bottom wing's end (8.5, 0) to the parcel corner
                    // (10, 0), then to the slanted wing's start. That start is 10 + 1.5 * (-0.5,
                    // 0.866), which is (9.25, 1.299).
                    Assert.Equal(new[] { 8.5f, 0, 10, 0, 9.25f, 1.299f }, new[] { c.Vertices[1].X, c.Vertices[1].Y, c.Vertices[2].X, c.Vertices[2].Y, c.Vertices[3].X, c.Vertices[3].Y }.Select(v => (float)Math.Round(v, 3)));
                };
                w.Click("tsbLoadAllBuildings", Set(Path.Combine(dir, "wings.xml"), "wingsSet.xml"));
                w.Click("tsbGeneCorner");
                corner(all[0]);

                // A wing off the edge makes no corner until SnapAll has put it on the edge; each
                // snap takes the corner out first and makes it anew.
                w.Click("tsbLoadAllBuildings", Set(Path.Combine(dir, "off.xml"), "offSet.xml"));
                w.Click("tsbGeneCorner");
                Assert.Equal(2, all[0].Shapes.Count);
                w.Click("tsbSnapAll");
                w.Click("tsbSnapAll");
                corner(all[0]);
                var snapped = (MassRectangle)all[0].Shapes[0];
                // Snapping moves the wing's bottom side from 0.05 down to 0 and keeps its top at
                // 1.05. The wing then spans 0 to 1.05, with height 1.05 and centre 0.525.
                Assert.Equal(new[] { 0.525f, 1.05f }, new[] { snapped.Y, snapped.Size2 }.Select(v => (float)Math.Round(v, 4)));

                w.Click("tsbAllBuildings");
                w.Click("tsbShowParcel");
            }
        }
    }
}
