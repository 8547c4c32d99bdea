using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ProceduralMass.Common;
using ProceduralMass.Mass;
using ProceduralMass.Mass.Shape;
using ProceduralMass.UI;
using Xunit;

namespace ProceduralMass.Tests
{
    /// <summary>
    /// The evaluation and file utilities of the main window (jobs 56-61), most of them on several
    /// files picked at once in the multi-select open dialog.
    /// </summary>
    public class WindowAnalysisTests
    {
        // A 10 x 10 parcel, its street along the bottom side; config is put in as given.
        private static string Parcel(string dir, string config = "")
        {
            string file = Path.Combine(dir, "parcel.xml");
            File.WriteAllText(file, "<Parcels><Parcel>"
                + "<Vertex X=\"0\" Y=\"0\" IsStreet=\"true\" /><Vertex X=\"10\" Y=\"0\" IsStreet=\"false\" />"
                + "<Vertex X=\"10\" Y=\"10\" IsStreet=\"false\" /><Vertex X=\"0\" Y=\"10\" IsStreet=\"false\" />"
                + config + "</Parcel></Parcels>");
            return file;
        }

        /// <summary>
        /// Writes a file of buildings as the variation jobs save them; each building is given as
        /// rectangles "X Y Size1 Size2 Floors" separated by ';'.
        /// </summary>
        private static string Buildings(string dir, string name, params string[] buildings)
        {
            string xml = string.Concat(buildings.Select(b => "<MassBuilding><Shapes>" + string.Concat(b.Split(';').Select((r, i) =>
            {
                string[] v = r.Trim().Split(' ');
                return string.Format("<MassRectangle ID=\"{0}\" X=\"{1}\" Y=\"{2}\" Z=\"0\" Height=\"1\" Floors=\"{5}\" Color=\"-8388608\" Size1=\"{3}\" Size2=\"{4}\" Rotation=\"0\" />",
                    i, v[0], v[1], v[2], v[3], v[4]);
            })) + "</Shapes></MassBuilding>"));
            string file = Path.Combine(dir, name);
            File.WriteAllText(file, "<MassBuildings>" + xml + "</MassBuildings>");
            return file;
        }

        /// <summary>
        /// The answer to the multi-select file dialog: several names, each in quotes, as Mono's
        /// dialog takes them in its name box.
        /// </summary>
        private static string Many(params string[] files)
        {
            return string.Join(" ", files.Select(f => "\"" + f + "\""));
        }

        private static float[] Numbers(string line)
        {
            return line.Split('\t').Select(float.Parse).ToArray();
        }

        // An L of two 3-storey wings, 4 x 1 and 1 x 4, sharing their left side x = 1 (area 8).
        private const string L = "3 1.5 4 1 3; 1.5 4 1 4 3";

        [Fact]
        public void BuildingsAreWrittenAsTextAndTextBuildingsCheckedForValidity()
        {
            string dir = WindowGraphTests.Dir("pm_wvalid");
            string parcel = Parcel(dir);
            string l = Buildings(dir, "l.xml", L);
            string moved = Buildings(dir, "moved.xml", "3 1.5 4 1 3; 2 4 1 4 3");   // the shared side broken
            string thick = Buildings(dir, "thick.xml", "3 1.5 4 2 3; 1.5 4 1 4 3"); // deeper than 1.5
            string two = Buildings(dir, "two.xml", L, "5 5 2 1 1");
            string cwd = Environment.CurrentDirectory;
            using (var w = new WindowDriver())
            {
                w.Click("tsbBuildingToTxt", Many(l, moved, thick, two));
                Assert.Equal("2\n3\t1.5\t4\t1\t0\t3\n1.5\t4\t1\t4\t0\t3\n", File.ReadAllText(Path.Combine(dir, "l.txt")).Replace("\r", ""));
                Assert.False(File.Exists(Path.Combine(dir, "two.txt")));
                Assert.Equal(File.ReadAllText(Path.Combine(dir, "l.txt")), File.ReadAllText(Path.Combine(dir, "two_0.txt")));
                Assert.Equal("1\n5\t5\t2\t1\t0\t1\n", File.ReadAllText(Path.Combine(dir, "two_1.txt")).Replace("\r", ""));

                // The sample and the parcel, then the designs to check; temp.txt is written in the
                // working directory.
                string[] texts = new[] { "l", "moved", "thick" }.Select(n => Path.Combine(dir, n + ".txt")).ToArray();
                Environment.CurrentDirectory = dir;
                try
                {
                    w.Click("tsbValid", texts[0], parcel, Many(texts));
                }
                finally
                {
                    Environment.CurrentDirectory = cwd;
                }
                Assert.Equal(new[] { texts[1], texts[2] }, w.Messages.OrderBy(m => m).ToArray());
                Assert.Equal("False", File.ReadAllText(Path.Combine(dir, "temp.txt")).Trim());
            }
        }

        [Fact]
        public void EnergyOfFilesAndInfoOfTheCurrentBuildingFollowTheParcelConfig()
        {
            string dir = WindowGraphTests.Dir("pm_wenergy");
            string parcel = Parcel(dir, "<Config><TargetArea Value=\"0.1\" /><Tower Value=\"2\" /></Config>");
            // A ring of 4 x 1 and 0.5 x 0.5 wings round a 3 x 0.5 courtyard (area 8.5), and the L.
            string ring = Buildings(dir, "ring.xml", "5 4.25 4 1 1; 5 5.75 4 1 1; 3.25 5 0.5 0.5 1; 6.75 5 0.5 0.5 1", "1 1 1 1 1");
            string l = Buildings(dir, "l.xml", L);
            using (var w = new WindowDriver())
            {
                w.Click("tsbLoadParcel", parcel);
                w.Click("tsbEnergy", Many(ring, l));
                string[] rows = File.ReadAllLines(Path.Combine(dir, "energy.txt"));
                Assert.Equal(2, rows.Length);
                // In name order: the L, then the ring (its first building only). The area column
                // is 0.25 |area / 100 - 0.1|; the courtyard of the ring lies in shadow.
                float[] energyL = Numbers(rows[0]), energyRing = Numbers(rows[1]);
                Assert.Equal(0.25 * 0.02, energyL[1], 5);
                Assert.Equal(0f, energyL[2]);
                Assert.Equal(0.25 * 0.015, energyRing[1], 5);
                Assert.True(energyRing[2] > 0);
                // The command line scores the same building with the same weighted heat and area
                // terms (and no courtyard, which the L has not), averaged.
                string text = Path.Combine(dir, "l.txt"), score = Path.Combine(dir, "score.txt");
                File.WriteAllText(text, "2\n3\t1.5\t4\t1\t0\t3\n1.5\t4\t1\t4\t0\t3\n");
                CommandLine.CalEnergy(text, parcel, score);
                Assert.Equal(float.Parse(File.ReadAllText(score)), energyL.Sum() / 3, 4);

                // A 2 x 2 square and a 2 x 1 wing of three floors beside it: the wing's third
                // floor is a tower from the config.
                var building = WindowGraphTests.Squares(w, 2);
                var wing = (MassRectangle)building.Shapes[1];
                wing.Size2 = 1;
                wing.Floors = 3;
                w.Messages.Clear();
                w.Click("tsbGetInfo");
                // Coverage 6 / 100; low depths 2 and 1; tower depth 1; height ratio 3 * 12 / (4 * 6).
                Assert.Equal(new[] { 0.06, 2, 1, 1, 1, 1.5 }, w.Messages.Single().Split('\n').Select(m => Math.Round(double.Parse(m), 4)).ToArray());
                Assert.Same(building, w.Get<System.Collections.Generic.List<MassBuilding>>("allBuildings").Single());

                w.Click("tsbShowParcel");
                Assert.False(VisualManager.ShowParcel);
            }
        }

        [Fact]
        public void ScreenshotsOfVariantsAreTakenThenDiffedClusteredSampledAndDeduplicated()
        {
            string dir = WindowGraphTests.Dir("pm_wsample");
            // v00 to v10: a 1 deep block from x = 1, 1 to 11 long; v11 is v00 0.1 longer, v12 a copy of v00.
            var files = Enumerable.Range(0, 11).Select(i => Buildings(dir, "v" + i.ToString("00") + ".xml", string.Format(CultureInfo.InvariantCulture, "{0} 1 {1} 1 1", 1 + (i + 1) / 2.0, i + 1))).ToList();
            files.Add(Buildings(dir, "v11.xml", "1.55 1 1.1 1 1"));
            files.Add(Buildings(dir, "v12.xml", "1.5 1 1 1 1"));
            string sample = Path.Combine(dir, "Sample"), bad = Path.Combine(dir, "Bad");
            Func<string, string[]> names = folder => Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
            Func<string[], string[]> triples = ns => ns.SelectMany(n => new[] { n + ".xml", n + "_3D.png", n + "_TopView.png" }).OrderBy(n => n, StringComparer.Ordinal).ToArray();
            using (var w = new WindowDriver())
            {
                var viewer = w.Get<Control>("d3dvMass");
                Color back = viewer.BackColor;
                w.Click("tsbShowGrid");
                w.Click("tsbConvertScreenShots", Many(files.ToArray()));
                Assert.Equal(back, viewer.BackColor);
                var canvas = w.Get<PaintCanvas>("pcMass");
                // The top view of v01 holds only its 2 x 1 outline. (The picture is drawn at the
                // canvas's place in its pane, below the page chooser: its top rows stay empty.)
                using (var top = new Bitmap(Path.Combine(dir, "v01_TopView.png")))
                {
                    var drawn = (from x in Enumerable.Range(0, top.Width)
                                 from y in Enumerable.Range(0, top.Height)
                                 let c = top.GetPixel(x, y)
                                 where c.A == 255 && c.ToArgb() != Color.White.ToArgb()
                                 select new Point(x, y)).ToList();
                    int width = drawn.Max(p => p.X) - drawn.Min(p => p.X), height = drawn.Max(p => p.Y) - drawn.Min(p => p.Y);
                    Assert.Equal(canvas.Size, top.Size);
                    Assert.InRange(width - height, canvas.LengthToScreen(1) - 1, canvas.LengthToScreen(1) + 1);
                }
                using (var threeD = new Bitmap(Path.Combine(dir, "v01_3D.png")))
                    Assert.Equal(viewer.Size, threeD.Size);

                // Differences from the loaded v00: shapes (X, Y, Size1, Size2) squared, summed.
                w.Click("tsbLoadAllBuildings", files[0]);
                w.Click("tsbDiff", Many(files.ToArray()));
                var diffs = File.ReadAllLines(Path.Combine(dir, "diff.txt")).Select(float.Parse).ToArray();
                Assert.Equal(Enumerable.Range(0, 11).Select(i => 1.25f * i * i).Concat(new[] { 0.0125f, 0 }), diffs.Select(d => (float)Math.Round(d, 4)));

                // Distances are the areas the outlines do not share.
                w.Click("tsbCluster", Many(files.ToArray()));
                var distance = File.ReadAllLines(Path.Combine(dir, "distance.txt")).Select(Numbers).ToArray();
                double[] length = Enumerable.Range(1, 11).Select(i => (double)i).Concat(new[] { 1.1, 1 }).ToArray();
                Assert.Equal(13, distance.Length);
                for (int i = 0; i < 13; i++)
                    Assert.Equal(length.Select(l => Math.Round(Math.Abs(l - length[i]), 2)), distance[i].Select(d => Math.Round(d, 2)));

                // Ten similar ones: the two copies, the nearest v11, then v01 on; into an existing Sample folder.
                Directory.CreateDirectory(sample);
                w.Click("tsbSampleSimiar", Many(files.ToArray()));
                Assert.Equal(triples(new[] { "v00", "v01", "v02", "v03", "v04", "v05", "v06", "v07", "v11", "v12" }), names(sample));
                // Eleven far apart from v00 on: all of v00 to v10; the folder is emptied first.
                w.Click("tsbSample", Many(files.ToArray()));
                Assert.Equal(triples(Enumerable.Range(0, 11).Select(i => "v" + i.ToString("00")).ToArray()), names(sample));

                // Copies of v00 go into Bad with their pictures; v11 differs by more than the threshold.
                w.Click("tsbRemoveSame", files[0], Many(files.ToArray()));
                Assert.Equal(triples(new[] { "v00", "v12" }), names(bad));
                Assert.True(File.Exists(files[11]));
                Assert.False(File.Exists(files[0]) || File.Exists(files[12]));

                // The screenshots and the load turned on the view of all buildings; it is turned
                // off again for the windows that follow.
                w.Click("tsbAllBuildings");
                Assert.False(VisualManager.ShowAllBuildings);
            }
        }
    }
}
