using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace ProceduralMass.Tests
{
    // Each job runs through CommandLine.Run, as Program.Main does, on files in a temp folder.
    // The text files carry no height: every new shape is 1 high.
    public class CommandLineTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "pm-cli-" + Guid.NewGuid().ToString("N"));

        // A 10 x 10 parcel, counter-clockwise; config is put inside <Config>.
        private const string Square = "<Vertex X=\"0\" Y=\"0\" IsStreet=\"true\"/><Vertex X=\"10\" Y=\"0\" IsStreet=\"false\"/>" +
            "<Vertex X=\"10\" Y=\"10\" IsStreet=\"false\"/><Vertex X=\"0\" Y=\"10\" IsStreet=\"true\"/>";

        public CommandLineTests()
        {
            Directory.CreateDirectory(dir);
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private string Write(string name, params string[] lines)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllLines(path, lines);
            return path;
        }

        private string Parcel(string vertices, string config = "")
        {
            return Write("parcel.xml", "<Parcels><Parcel>" + vertices + "<Config>" + config + "</Config></Parcel></Parcels>");
        }

        private string Run(params string[] args)
        {
            string output = Path.Combine(dir, "out.txt");
            CommandLine.Run(args.Concat(new[] { output }).ToArray());
            return File.ReadAllText(output).Trim();
        }

        private static double[][] Rows(string text)
        {
            return text.Split('\n').Skip(1)
                .Select(l => l.Split('\t', ' ').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray()).ToArray();
        }

        [Fact]
        public void EnergyOfAUShapeWithItsFacingWallsHalfShaded()
        {
            // One floor of height 1: wings y 1..2 and 2.5..3.5 (x 1..5) joined by x 1..2. A0 = 8.5,
            // outline 19, heat -8.5/(8.5+19); heat weight 1.875/cbrt(1*100); area |0.085-0.6|.
            // Under 45 degree light each wing shades the lower 0.5 of the other's 3-long court
            // wall: court = 2*1.5/19.
            string building = Write("u.txt", "3", "3\t1.5\t4\t1\t0\t1", "3\t3\t4\t1\t0\t1", "1.5\t2.25\t1\t0.5\t0\t1");
            double heat = -8.5 / 27.5, wH = 1.875 / Math.Pow(100, 1 / 3.0);
            double expected = (heat * wH + 1 + 0.25 * 0.515 + 0.375 * 3 / 19) / 3;   // 0.354368

            string energy = Run("-energy", building, Parcel(Square, "<TargetArea Value=\"0.6\"/>"));

            Assert.Equal(expected, double.Parse(energy, CultureInfo.InvariantCulture), 4);
        }

        [Fact]
        public void ValidChecksSizeParcelThicknessAndSharedLinesOfTheSample()
        {
            string parcel = Parcel(Square);   // no Thickness node: 0.3 <= depth <= 1.5
            string sample = Write("sample.txt", "1", "5\t5\t2\t1\t0\t3");
            Func<string, string> valid = row => Run("-valid", Write("in.txt", "1", row), sample, parcel);

            Assert.Equal("True", valid("5\t5\t2\t1\t0\t3"));
            Assert.Equal("True", valid("5\t5\t0.2\t1\t0\t3"));   // the depth is Size2 here
            Assert.Equal("False", valid("5\t5\t2\t2\t0\t3"));    // too thick
            Assert.Equal("False", valid("5\t5\t2\t0.2\t0\t3"));  // too thin
            Assert.Equal("False", valid("9.5\t5\t2\t1\t0\t3"));  // over the parcel's right edge

            // The L's two wings share their left side x = 1; moving the upright wing breaks it.
            string l = Write("l.txt", "2", "3\t1.5\t4\t1\t0\t3", "1.5\t4\t1\t4\t0\t3");
            Assert.Equal("True", Run("-valid", l, l, parcel));
            Assert.Equal("False", Run("-valid", Write("in.txt", "2", "3\t1.5\t4\t1\t0\t3", "2\t4\t1\t4\t0\t3"), l, parcel));
        }

        [Fact]
        public void ConstraintBlendsTheBasesUntilTheGoalLinesReachTheirGoals()
        {
            // Shape 1 is turned a quarter turn, so its line 1 lies at Y + Size1/2 (3 here).
            string input = Write("in.txt", "2", "5\t5\t2\t1\t0\t3", "2\t2\t2\t1\t1.570796\t1");
            string bases = Write("bases.txt", "2",
                "2", "5\t5\t2.5\t1\t0\t3", "2\t2\t2\t1\t1.570796\t1",     // A: right side 6 -> 6.25
                "2", "5\t5.5\t2\t2\t0\t3", "2\t2\t3\t1\t1.570796\t1");    // B: shape 1's line 1 3 -> 3.5
            string flag = Path.Combine(dir, "flag.txt");

            // Right side of shape 0 at 6.125 needs wA = 0.5; line 1 of shape 1 at 3.2 needs wB = 0.4.
            Func<string, double[][]> solve = goal =>
            {
                CommandLine.Run(new[] { "-constraint", input, bases, goal, Path.Combine(dir, "out.txt"), flag });
                return Rows(File.ReadAllText(Path.Combine(dir, "out.txt")).Trim());
            };

            var rows = solve(Write("goal.txt", "0\t1\t6.125", "1\t1\t3.2"));
            Assert.Equal("1", File.ReadAllText(flag).Trim());
            double[][] expected = { new[] { 5, 5.2, 2.25, 1.4, 0, 3 }, new[] { 2, 2, 2.4, 1, 1.570796, 1 } };
            Assert.Equal(2, rows.Length);
            for (int i = 0; i < 2; i++)
                for (int j = 0; j < 6; j++)
                    Assert.Equal(expected[i][j], rows[i][j], 3);

            // A right side at 7 would take wA = 4, beyond the blend: flag -2 and the input unchanged.
            rows = solve(Write("goal.txt", "0\t1\t7"));
            Assert.Equal("-2", File.ReadAllText(flag).Trim());
            Assert.Equal(new double[] { 5, 5, 2, 1, 0, 3 }, rows[0]);
        }

        [Fact]
        public void CornerFillsTheSlantedParcelCorner()
        {
            // The wings of CornerGeneratorTests: one on y = 0 ending at x = 8.5, one on the 120
            // degree edge from (10, 0) starting 1.5 along it at (9.25, 1.299).
            string building = Write("wings.txt", "2", "6.5\t0.5\t4\t1\t0\t3", "7.816987\t2.781089\t4\t1\t2.094395\t2");
            string parcel = Parcel("<Vertex X=\"0\" Y=\"0\" IsStreet=\"true\"/><Vertex X=\"10\" Y=\"0\" IsStreet=\"true\"/>" +
                "<Vertex X=\"5\" Y=\"8.660254\" IsStreet=\"false\"/><Vertex X=\"0\" Y=\"8.660254\" IsStreet=\"false\"/>");

            var rows = Rows(Run("-corner", building, parcel));

            // l3 x = 8.5 meets l4 (through (9.25, 1.299), across the slanted edge) at y = 0.866.
            double[] expected = { 8.5, 0.866025, 8.5, 0, 10, 0, 9.25, 1.299038, 2 };
            Assert.Single(rows);
            for (int j = 0; j < 9; j++)
                Assert.Equal(expected[j], rows[0][j], 3);
        }

        [Fact]
        public void ParcelFileWithoutParcelsRootStopsTheJobBeforeAnyOutput()
        {
            string building = Write("b.txt", "1", "5\t5\t2\t1\t0\t3");
            string parcel = Write("parcel.xml", "<Parcel>" + Square + "</Parcel>");
            string output = Path.Combine(dir, "out.txt");

            Assert.Throws<FormatException>(() => CommandLine.Run(new[] { "-energy", building, parcel, output }));
            Assert.False(File.Exists(output));
        }
    }
}
