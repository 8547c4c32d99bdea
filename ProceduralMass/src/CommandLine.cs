/*
 * Runs one of four batch jobs, chosen by the first argument. Each job reads buildings made of
 * rectangles from tab-separated text files and parcels from XML, runs an analysis, and writes
 * plain-text results to the given output path. Each building file starts with a shape count,
 * followed by one line per rectangle holding X, Y, Size1, Size2, Rotation and Floors. SaveBuilding
 * writes the same layout, so a building produced by SolveConstraint can be read back by
 * LoadBuilding. Jobs that take a parcel file use only its first parcel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProceduralMass.Mass;
using System.Xml;
using System.IO;
using ProceduralMass.Optimization;
using ProceduralMass.Mass.Shape;
using ProceduralMass.UI;
using ProceduralMass.Editor;
using System.Drawing.Imaging;
using SlimDX;
using ProceduralMass.Common;
using ProceduralMass.Utility;
using Point = System.Drawing.PointF;
using Vector2 = SlimDX.Vector2;
using ProceduralMass.Variation;
using ProceduralMass.Variation.VariationItems;

namespace ProceduralMass
{
    public static class CommandLine
    {
        /// <summary>
        /// Matches args[0] exactly, and an unrecognised flag does nothing. The jobs read 3, 4, 5
        /// and 3 further arguments respectively, so a shorter array throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static void Run(string[] args)
        {
            if (args[0] == "-energy")
            {
                CalEnergy(args[1], args[2], args[3]);
            }
            else if (args[0] == "-valid")
            {
                TestValid(args[1], args[2], args[3], args[4]);
            }
            else if (args[0] == "-constraint")
            {
                SolveConstraint(args[1], args[2], args[3], args[4], args[5]);
            }
            else if (args[0] == "-corner")
            {
                AddCorner(args[1], args[2], args[3]);
            }
        }

        /// <summary>
        /// Scores the building against the first parcel using heat, area and courtyard items, and
        /// writes the combined score as a single number.
        /// </summary>
        public static void CalEnergy(string input, string parcel, string output)
        {
            var mb = LoadBuilding(input);
            var parcels = LoadParcel(parcel);

            UnionShape union = new UnionShape();
            union.Building = mb;
            // [1] light: the ratio of courtyard area of the total area
            var polygons = union.GetBoundaryUnion(true)[0];
            var courtArea = Utility.Geometry.Area.CalArea(polygons.Item1, polygons.Item2);
            var totalArea = parcels[0].Area();

            // [2] area
            AreaItem areaI = new AreaItem();
            // [3] heat
            HeatItem heatI = new HeatItem();
            // [4] courtyard
            CourtyardItem courtI = new CourtyardItem();

            // 0.6 is used unless the parcel's config node has a TargetArea child, in which case
            // its Value attribute replaces it.
            areaI.TargetRatio = 0.6f;

            var parcel_a = parcels[0];
            if (parcel_a.ConfigNode != null)
            {
                XmlNode area = parcel_a.ConfigNode.SelectSingleNode("TargetArea");
                if (area != null)
                    areaI.TargetRatio = XmlIO.GetAttributeFloat(area, "Value");
            }

            float area1 = parcel_a.Area();
            heatI.Building = mb;

            heatI.PrepareExpression();
            areaI.Building = mb;
            areaI.ParcelArea = area1;
            areaI.BaseOnly = true;
            areaI.GenerateExpression();

            courtI.Building = mb;
            courtI.HeightAngle = (float)(Math.PI / 4);
            courtI.GenerateExpression();

            // The heat weight is 1.875 divided by the cube root of (mean shape height times parcel
            // area). For example, a mean height of 10 and an area of 100 give the cube root of
            // 1000, which is 10, so the weight is 0.1875.
            heatI.Weight = 1.875f / (float)Math.Pow(mb.Shapes.Average(ms => ms.Height) * area1, 1 / 3.0);

            areaI.Weight = 0.25f;
            courtI.Weight = 0.375f;

            using (StreamWriter writer = new StreamWriter(output))
            {
                // Adds the three weighted first values plus 1, then divides by 3. For example,
                // heat 2 at weight 0.1875 gives 0.375; adding 1, area 1 × 0.25 and courtyard 1 ×
                // 0.375 makes 2, and 2 / 3 is about 0.667.
                float aveVal = (heatI.CalCurrentValue()[0] * heatI.Weight + 1 + areaI.CalCurrentValue()[0] * areaI.Weight + courtI.CalCurrentValue()[0] * courtI.Weight) / 3.0f;
                writer.WriteLine(aveVal.ToString());
            }
        }

        /// <summary>
        /// Builds the linear constraints for the sample building under a hard thickness constraint,
        /// then evaluates them on the input building's values. Writes True only if every constraint
        /// passes. The input building's shape order must match the sample's variable layout.
        /// </summary>
        public static void TestValid(string input, string sample, string parcel, string output)
        {
            var mb = LoadBuilding(input);
            var sm = LoadBuilding(sample);
            var parcels = LoadParcel(parcel);

            ConstrainedGradientOptimization optimizer = new ConstrainedGradientOptimization();
            optimizer.Buildings = new List<MassBuilding> { sm };
            optimizer.Parcels = parcels;


            // After this, the thickness item added next is the only entry in Items.
            optimizer.Items.Clear();

            var thick = new ThicknessItem();
            optimizer.Items.Add(thick);
            thick.IsHardConstraint = true;
            // The bounds 0.3 to 1.5 apply unless the parcel config has a Thickness child, in which
            // case its Min and Max attributes replace both.
            thick.ThicknessMin = 0.3f;
            thick.ThicknessMax = 1.5f;

            if (parcels[0].ConfigNode != null)
            {
                XmlNode node = parcels[0].ConfigNode.SelectSingleNode("Thickness");
                if (node != null)
                {
                    thick.ThicknessMin = XmlIO.GetAttributeFloat(node, "Min");
                    thick.ThicknessMax = XmlIO.GetAttributeFloat(node, "Max");
                }
            }


            thick.Building = sm;
            thick.GenerateExpression();

            optimizer.Prepare(sm, -1, 0);
            QP qp = optimizer.GenerateQP(sm, parcels[0]);
            // Constraints and VariableIndices are parallel lists: entry i of VariableIndices maps
            // each coefficient of constraint i to a position in samples.
            List<LinearConstraint> cons = qp.Constraints;
            List<int[]> varInd = qp.VariableIndices;

            // Each shape gets four slots starting at i << 2, holding X, Y, Size1 and Size2 in that
            // order; for example, shape 2 fills indices 8 to 11. Rotation and Floors are not
            // sampled.
            double[] samples = new double[mb.Shapes.Count << 2];
            MassRectangle rect;
            for (int i = 0; i < mb.Shapes.Count; i++)
            {
                rect = mb.Shapes[i] as MassRectangle;
                samples[i << 2] = rect.X;
                samples[(i << 2) | 1] = rect.Y;
                samples[(i << 2) | 2] = rect.Size1;
                samples[(i << 2) | 3] = rect.Size2;
            }

            bool result = true;
            for (int i = 0; i < cons.Count; i++)
            {
                LinearConstraint c = cons[i];
                double[] s = new double[c.N];

                for (int j = 0; j < s.Length; j++)
                {
                    int varI = varInd[i][j];
                    s[j] = samples[varI];
                }

                // The shared threshold is multiplied by 4 only for this Verify call and divided
                // back afterwards, so the check tolerates four times the usual numeric error.
                Settings.NumericThreshold *= 4;
                bool ok = c.Verify(s);
                Settings.NumericThreshold /= 4;

                // Stops at the first failing constraint. With no constraints, result stays true.
                if (!ok)
                {
                    result = false;
                    break;
                }
            }

            // output the result
            using (StreamWriter writer = new StreamWriter(output))
            {
                writer.WriteLine(result.ToString());
            }
        }

        /// <summary>
        /// Interpolates the input building with the base buildings toward the goals in the goal
        /// file. Writes vi.Flag to the flag file and the resulting building to output in the
        /// LoadBuilding format.
        /// </summary>
        public static void SolveConstraint(string input, string bases, string goal, string output, string flag)
        {
            VariationInterpolation vi = new VariationInterpolation();
            vi.Original = LoadBuilding(input);
            vi.Buildings = LoadBuildings(bases);

            var gs = VariationInterpolation.LoadGoal(goal);

            var newMB = vi.InterpolateWithGoal(gs);

            // output the flag
            using (StreamWriter writer = new StreamWriter(flag))
            {
                writer.WriteLine(vi.Flag);
            }

            SaveBuilding(newMB, output);
        }

        /// <summary>
        /// Parses the XML file and hands its root element to Parcel.LoadList.
        /// </summary>
        public static List<Parcel> LoadParcel(string parcel)
        {
            var xml = new XmlDocument();
            xml.Load(parcel);
            var pars = Parcel.LoadList(xml.DocumentElement);
            return pars;
        }

        /// <summary>
        /// Reads a count line, then that many lines of six tab-separated fields parsed with the
        /// current culture; extra fields are ignored. A file with fewer lines than the count makes
        /// ReadLine return null, and the following Split then throws.
        /// </summary>
        public static MassBuilding LoadBuilding(string input)
        {
            var mb = new MassBuilding();

            // load mb from input 
            using (StreamReader reader = new StreamReader(input))
            {
                var count = int.Parse(reader.ReadLine());

                for (var i = 0; i < count; i++)
                {
                    var line = reader.ReadLine();
                    var word = line.Split('\t');
                    var shape = MassShape.Create(MassShapeType.Rectangle) as MassRectangle;
                    shape.X = float.Parse(word[0]);
                    shape.Y = float.Parse(word[1]);
                    shape.Size1 = float.Parse(word[2]);
                    shape.Size2 = float.Parse(word[3]);
                    shape.Rotation = float.Parse(word[4]);
                    shape.Floors = int.Parse(word[5]);

                    mb.AddShape(shape);
                }
            }
            return mb;
        }

        /// <summary>
        /// Reads a building count first; each building then follows as its own block of a
        /// shape-count line plus that many shape lines, the same block format LoadBuilding reads.
        /// </summary>
        public static List<MassBuilding> LoadBuildings(string input)
        {
            var mbs = new List<MassBuilding>();

            // load mb from input 
            using (StreamReader reader = new StreamReader(input))
            {
                var totalBuilding = int.Parse(reader.ReadLine());

                for (var i = 0; i < totalBuilding; i++)
                {
                    MassBuilding mb = new MassBuilding();
                    var count = int.Parse(reader.ReadLine());

                    for (var j = 0; j < count; j++)
                    {
                        var line = reader.ReadLine();
                        var word = line.Split('\t');
                        var shape = MassShape.Create(MassShapeType.Rectangle) as MassRectangle;
                        shape.X = float.Parse(word[0]);
                        shape.Y = float.Parse(word[1]);
                        shape.Size1 = float.Parse(word[2]);
                        shape.Size2 = float.Parse(word[3]);
                        shape.Rotation = float.Parse(word[4]);
                        shape.Floors = int.Parse(word[5]);

                        mb.AddShape(shape);
                    }


                    mbs.Add(mb);
                }
            }
            return mbs;
        }

        /// <summary>
        /// Writes the count line and one tab-separated line per shape, in the order LoadBuilding
        /// reads them. Every shape must be a MassRectangle, since rect is used without a null
        /// check.
        /// </summary>
        public static void SaveBuilding(MassBuilding mb, string output)
        {
            using (StreamWriter writer = new StreamWriter(output))
            {
                writer.WriteLine(mb.Shapes.Count);
                MassRectangle rect;
                foreach (var ms in mb.Shapes)
                {
                    rect = ms as MassRectangle;
                    writer.WriteLine("{0}\t{1}\t{2}\t{3}\t{4}\t{5}", rect.X, rect.Y, rect.Size1, rect.Size2, rect.Rotation, rect.Floors);
                }
            }
        }

        /// <summary>
        /// Analyses the parcel before generating corners. Then writes the number of MassCorner
        /// shapes and, for each corner, its four vertices as "x y" pairs separated by tabs,
        /// followed by its floor count.
        /// </summary>
        public static void AddCorner(string input, string parcel, string output)
        {
            var building = LoadBuilding(input);
            CornerGenerator generator = new CornerGenerator();
            generator.Building = building;
            var parcels = LoadParcel(parcel);
            generator.Parcel = parcels[0];

            generator.AnalysisParcel();

            generator.GenerateCorner();

            using (StreamWriter writer = new StreamWriter(output))
            {
                // LoadBuilding creates only rectangles, so every MassCorner counted here was added
                // to the building's shapes by GenerateCorner.
                writer.WriteLine("{0}",building.Shapes.Count(s => s is MassCorner));
                MassCorner corner;
                foreach (var ms in building.Shapes)
                {
                    corner = ms as MassCorner;
                    if (corner != null)
                    {
                        writer.WriteLine("{0} {1}\t{2} {3}\t{4} {5}\t{6} {7}\t{8}", corner.Vertices[0].X, corner.Vertices[0].Y, 
                            corner.Vertices[1].X, corner.Vertices[1].Y,
                            corner.Vertices[2].X, corner.Vertices[2].Y,
                            corner.Vertices[3].X, corner.Vertices[3].Y,corner.Floors);
                    }
                }
            }

        }

    }
}
