using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;

using SlimDX;

using ProceduralMass.Common;
using ProceduralMass.Mass;
using ProceduralMass.Mass.Shape;
using ProceduralMass.Utility;

namespace ProceduralMass.Variation
{
    /// <summary>
    /// Grows a building on a parcel by simulated annealing. Each step adds, deletes, moves or
    /// scales one rectangle, or applies a special operation proposed by an energy item, and keeps
    /// the change when the weighted energy of the items allows it. New rectangles are drawn from
    /// the statistics of a sample building.
    /// </summary>
    public class SimulatedAnnealing
    {
        /// <summary>
        /// An operation proposed by an energy item for the next step.
        /// </summary>
        public class SpecialOperation
        {
            /// <summary>
            /// 0 add, 1 delete, 2 move, 3 scale.
            /// </summary>
            public int OP;
            /// <summary>
            /// The shape the operation works on; -1 for an add.
            /// </summary>
            public int Index;
            public PointF Position;
            public SizeF Size;
            public float Rotation;
            /// <summary>
            /// Weight of the operation in the roulette wheel, beside InitWeight.
            /// </summary>
            public float Weight;
        }

        public List<EnergyItem> Energies { get; } = new List<EnergyItem>();

        public Random rand = new Random();

        #region Sample statistics
        // Size1 and Size2 of the sample rectangles pooled in one list.
        public float sizeAvg, sizeVar;
        public float sizeMax, sizeMin;

        protected float fAvg, fMax, fMin;

        protected MassBuilding sample;
        /// <summary>
        /// Number of sample shapes on each 15° step (π/12) counted from a parcel edge angle.
        /// </summary>
        protected Dictionary<int, int> rotationValue = new Dictionary<int, int>();
        protected Color color;
        protected float floorHeight;
        #endregion

        /// <summary>
        /// Roulette weights of the four basic operations: add, delete, move, scale.
        /// </summary>
        protected float[] InitWeight = { 1f, 1f, 1f, 1f };
        /// <summary>
        /// A move or scale goes this part of the way to the drawn value.
        /// </summary>
        protected float ChangeRatio = 0.5f;
        /// <summary>
        /// A rectangle side closer than this to a parallel parcel line or side of another shape is
        /// moved onto it.
        /// </summary>
        public float SnapingThreshold = 0.1f;

        public int StepCount { get; protected set; }

        protected CornerGenerator CG = new CornerGenerator();

        /// <summary>
        /// When set, every accepted step adds "T,energy" to logFilename.csv and writes the building
        /// to logFilename_N.xml.
        /// </summary>
        public string logFilename;
        /// <summary>
        /// When set, the timings of a successful run are appended to this file.
        /// </summary>
        public string timefile;
        /// <summary>
        /// Time spent in each energy item, by its index in Energies.
        /// </summary>
        protected Stopwatch[] sws = Enumerable.Range(0, 10).Select(i => new Stopwatch()).ToArray();

        /// <summary>
        /// Use the building as a sample
        /// </summary>
        public void SetSample(MassBuilding building, Parcel parcel)
        {
            sample = building;
            rotationValue.Clear();
            color = building.Shapes[0].Color;

            List<float> listSize = new List<float>();
            List<int> listFloor = new List<int>();
            List<float> angles = parcel.GetAngles();
            foreach (MassShape shape in sample.Shapes)
            {
                listFloor.Add(shape.Floors);

                // (rotation - parcel angle) folded into [0, π/2] and rounded to a 15° step; the
                // parcel angle with the smallest rounding error wins.
                List<int> indexs = new List<int>();
                List<double> abs = new List<double>();
                foreach (float angle in angles)
                {
                    double r = shape.Rotation - angle;
                    while (r < 0) r += Math.PI / 2;
                    while (r > Math.PI / 2) r -= Math.PI / 2;
                    indexs.Add((int)Math.Round(r / (Math.PI / 12)));
                    abs.Add(Math.Abs(r - indexs.Last() * Math.PI / 12));
                }
                int curRotation = indexs[abs.IndexOf(abs.Min())];
                if (!rotationValue.ContainsKey(curRotation))
                {
                    rotationValue.Add(curRotation, 0);
                }
                rotationValue[curRotation]++;

                listSize.Add(((MassRectangle)shape).Size1);
                listSize.Add(((MassRectangle)shape).Size2);
            }

            sizeAvg = listSize.Average();
            sizeVar = listSize.Sum(s => (s - sizeAvg) * (s - sizeAvg)) / listSize.Count;
            sizeMax = listSize.Max();
            sizeMin = listSize.Min();

            fAvg = (float)listFloor.Average();
            fMax = listFloor.Max();
            fMin = listFloor.Min();

            floorHeight = building.Shapes[0].Height / building.Shapes[0].Floors;

            foreach (EnergyItem item in Energies)
            {
                item.SA = this;
                item.SetSample(sample, parcel);
            }
        }

        /// <summary>
        /// Anneals from an empty building until the energy falls below 0.05. Returns null after
        /// 5000 steps.
        /// </summary>
        public virtual MassBuilding Generate(Parcel parcel)
        {
            Stopwatch sw1 = new Stopwatch();
            Stopwatch sw2 = new Stopwatch();
            Stopwatch sw3 = new Stopwatch();
            for (int i = 0; i < sws.Length; i++)
            {
                sws[i] = new Stopwatch();
            }

            StreamWriter logString = null;
            int log = 0;
            if (!string.IsNullOrEmpty(logFilename))
            {
                logString = new StreamWriter(logFilename + ".csv");
            }

            List<SpecialOperation> curSpecials = new List<SpecialOperation>();
            float[] curWeight = new float[4];
            for (int i = 0; i < 4; i++)
            {
                curWeight[i] = InitWeight[i];
            }

            MassBuilding building = new MassBuilding();
            CG.Building = building;
            CG.Parcel = parcel;
            CG.AnalysisParcel();

            // The first step is compared against 100, so it is always accepted.
            float ePrime = 100;
            float eCur = 100;
            float T = 0.05f;
            StepCount = 0;
            do
            {
                sw1.Start();
                CG.RemoveCorner();

                // Roulette over the four basic weights, then the special operations. An empty
                // building can only add.
                int randomFirst = 0;
                SpecialOperation randomSecond = null;
                if (building.Shapes.Count > 0)
                {
                    float currentRandom = (float)rand.NextDouble() * (curWeight.Sum() + curSpecials.Sum(o => o.Weight));
                    for (int i = 0; i < 4; i++)
                    {
                        currentRandom -= curWeight[i];
                        if (currentRandom < 0)
                        {
                            randomFirst = i;
                            break;
                        }
                    }
                    if (currentRandom >= 0)
                    {
                        for (int i = 0; i < curSpecials.Count; i++)
                        {
                            currentRandom -= curSpecials[i].Weight;
                            if (currentRandom < 0)
                            {
                                randomFirst = -1;
                                randomSecond = curSpecials[i];
                                break;
                            }
                        }
                    }
                }

                // Snapshot for the rollback: Rotate and Snap may change other shapes too.
                float[,] shapeTmp = new float[building.Shapes.Count, 5];
                for (int i = 0; i < building.Shapes.Count; i++)
                {
                    MassRectangle rec = building.Shapes[i] as MassRectangle;
                    shapeTmp[i, 0] = rec.X;
                    shapeTmp[i, 1] = rec.Y;
                    shapeTmp[i, 2] = rec.Size1;
                    shapeTmp[i, 3] = rec.Size2;
                    shapeTmp[i, 4] = rec.Rotation;
                }

                MassShape shape = null;
                int roleIndex = -1;
                if (randomFirst == -1)
                {
                    // The rollback below treats a special operation as the basic one of its kind.
                    randomFirst = randomSecond.OP;
                }
                switch (randomFirst)
                {
                    // add
                    case 0:
                        if (randomSecond == null)
                        {
                            shape = GenerateShape(parcel);
                        }
                        else
                        {
                            shape = MassShape.Create(MassShapeType.Rectangle);
                            shape.X = randomSecond.Position.X;
                            shape.Y = randomSecond.Position.Y;
                            shape.Z = 0;
                            shape.Floors = (int)Math.Round(RandomGenerator.RandomMMM(fAvg, fMin, fMax, 2));
                            shape.Height = shape.Floors * floorHeight;
                            shape.Color = color;
                            shape.Rotation = randomSecond.Rotation;
                            ((MassRectangle)shape).Size1 = randomSecond.Size.Width;
                            ((MassRectangle)shape).Size2 = randomSecond.Size.Height;
                        }
                        building.AddShape(shape, false);
                        break;
                    // delete
                    case 1:
                        roleIndex = randomSecond == null ? rand.Next(building.Shapes.Count) : randomSecond.Index;
                        shape = building.Shapes[roleIndex];
                        building.RemoveShape(shape);
                        break;
                    // move
                    case 2:
                        shape = building.Shapes[randomSecond == null ? rand.Next(building.Shapes.Count) : randomSecond.Index];
                        if (rand.Next(2) == 0)
                        {
                            float x = randomSecond == null ? (float)(rand.NextDouble() * (parcel.XMax - sizeMin - (parcel.XMin + sizeMin)) + (parcel.XMin + sizeMin)) : randomSecond.Position.X;
                            shape.X = shape.X + ChangeRatio * (x - shape.X);
                        }
                        else
                        {
                            float y = randomSecond == null ? (float)(rand.NextDouble() * (parcel.YMax - sizeMin - (parcel.YMin + sizeMin)) + (parcel.YMin + sizeMin)) : randomSecond.Position.Y;
                            shape.Y = shape.Y + ChangeRatio * (y - shape.Y);
                        }
                        break;
                    // scale
                    case 3:
                        shape = building.Shapes[randomSecond == null ? rand.Next(building.Shapes.Count) : randomSecond.Index];
                        if (rand.Next(2) == 0)
                        {
                            float w = randomSecond == null ? GenerateSize() : randomSecond.Size.Width;
                            shape.Scaling = new Vector2(shape.Scaling.X + ChangeRatio * (w - shape.Scaling.X), shape.Scaling.Y);
                        }
                        else
                        {
                            float h = randomSecond == null ? GenerateSize() : randomSecond.Size.Height;
                            shape.Scaling = new Vector2(shape.Scaling.X, shape.Scaling.Y + ChangeRatio * (h - shape.Scaling.Y));
                        }
                        break;
                }

                // The new or changed shape is snapped first, then every shape Rotate turned.
                List<MassShape> changedShape = Rotate(building, parcel);
                if (randomFirst != 1)
                {
                    Snap(building, shape, parcel);
                }
                foreach (MassShape s in changedShape)
                {
                    if (s != shape)
                    {
                        Snap(building, s, parcel);
                    }
                }
                CG.GenerateCorner();

                // CalEnergy proposes the specials and weights of the next step.
                curSpecials.Clear();
                for (int i = 0; i < curWeight.Length; i++)
                {
                    curWeight[i] = InitWeight[i];
                }
                ePrime = eCur;
                sw1.Stop();

                sw2.Start();
                eCur = CalEnergy(building, parcel, curSpecials, curWeight);
                sw2.Stop();

                sw3.Start();
                bool accept = true;
                if (eCur > ePrime)
                {
                    double r = Math.Exp((ePrime - eCur) / T);
                    if (eCur == float.PositiveInfinity || rand.NextDouble() > r)
                    {
                        // rollback
                        CG.RemoveCorner();
                        switch (randomFirst)
                        {
                            case 0:
                                building.RemoveShape(shape);
                                break;
                            case 1:
                                building.InsertShape(roleIndex, shape, false);
                                break;
                        }
                        for (int i = 0; i < building.Shapes.Count; i++)
                        {
                            MassRectangle tmp = building.Shapes[i] as MassRectangle;
                            tmp.X = shapeTmp[i, 0];
                            tmp.Y = shapeTmp[i, 1];
                            tmp.Size1 = shapeTmp[i, 2];
                            tmp.Size2 = shapeTmp[i, 3];
                            tmp.Rotation = shapeTmp[i, 4];
                        }
                        CG.GenerateCorner();

                        curSpecials.Clear();
                        for (int i = 0; i < curWeight.Length; i++)
                        {
                            curWeight[i] = InitWeight[i];
                        }
                        // The restored building keeps its energy; the items propose again for it.
                        if (building.Shapes.Count == 0)
                        {
                            eCur = CalEnergy(building, parcel, curSpecials, curWeight);
                        }
                        else
                        {
                            eCur = ePrime;
                            ReProposal(building, parcel, curSpecials, curWeight);
                        }
                        accept = false;
                    }
                    else
                    {
                        T *= 0.98f;
                    }
                }

                if (accept && logString != null)
                {
                    logString.Write(T);
                    logString.Write(",");
                    logString.WriteLine(eCur);
                    log++;
                    string filename = logFilename + "_" + log.ToString() + ".xml";
                    XmlDocument xmlFile = new XmlDocument();
                    XmlNode root = xmlFile.AppendChild(xmlFile.CreateElement("MassBuildings"));
                    root.AppendChild(building.Save(xmlFile, filename));
                    xmlFile.Save(filename);
                }

                StepCount++;
                sw3.Stop();
                if (StepCount >= 5000)
                {
                    if (logString != null)
                        logString.Close();
                    return null;
                }
            } while (eCur >= 0.05f);

            if (timefile != null)
            {
                using (StreamWriter sw = new StreamWriter(timefile, true))
                {
                    sw.WriteLine("sw1:{0}", sw1.ElapsedMilliseconds);
                    sw.WriteLine("sw2:{0}", sw2.ElapsedMilliseconds);
                    sw.WriteLine("sw3:{0}", sw3.ElapsedMilliseconds);
                    sw.WriteLine("stepcount:{0}", StepCount);
                    for (int i = 0; i < sws.Length; i++)
                    {
                        sw.WriteLine("sws[{0}]:{1}", i, sws[i].ElapsedMilliseconds);
                    }
                }
            }

            if (logString != null)
            {
                logString.Close();
            }
            return building;
        }

        /// <summary>
        /// A rectangle drawn from the sample statistics, centred inside the parcel bounds.
        /// </summary>
        protected MassShape GenerateShape(Parcel parcel)
        {
            MassShape shape = MassShape.Create(MassShapeType.Rectangle);

            float xMax = parcel.XMax - sizeMin;
            float xMin = parcel.XMin + sizeMin;
            float yMax = parcel.YMax - sizeMin;
            float yMin = parcel.YMin + sizeMin;
            shape.X = (float)(rand.NextDouble() * (xMax - xMin) + xMin);
            shape.Y = (float)(rand.NextDouble() * (yMax - yMin) + yMin);
            shape.Floors = (int)Math.Round(RandomGenerator.RandomMMM(fAvg, fMin, fMax, 2));
            shape.Z = 0;
            shape.Height = shape.Floors * floorHeight;
            shape.Color = color;

            List<float> angles = parcel.GetAngles();
            shape.Rotation = angles[rand.Next(angles.Count)] + RandomValueFromSample(rotationValue) * (float)Math.PI / 12;

            ((MassRectangle)shape).Size1 = GenerateSize();
            ((MassRectangle)shape).Size2 = GenerateSize();

            return shape;
        }

        /// <summary>
        /// The size is drawn by RandomMMM from the sample's average, minimum and maximum.
        /// </summary>
        public float GenerateSize()
        {
            return (float)RandomGenerator.RandomMMM(sizeAvg, sizeMin, sizeMax, 2);
        }

        /// <summary>
        /// A key of the histogram, drawn in proportion to its count; 0 for an empty one.
        /// </summary>
        protected int RandomValueFromSample(Dictionary<int, int> values)
        {
            int r = rand.Next(values.Values.Sum());
            foreach (KeyValuePair<int, int> kvp in values)
            {
                r -= kvp.Value;
                if (r < 0)
                {
                    return kvp.Key;
                }
            }
            return 0;
        }

        /// <summary>
        /// Turns every shape to the direction of its nearest parcel line plus the sample's 15° step
        /// closest to its present rotation. Returns the shapes it turned.
        /// </summary>
        protected List<MassShape> Rotate(MassBuilding building, Parcel parcel)
        {
            List<MassShape> changed = new List<MassShape>();
            IEnumerable<int> steps = rotationValue.Count > 0 ? (IEnumerable<int>)rotationValue.Keys : new int[] { 0 };
            foreach (MassShape shape in building.Shapes)
            {
                MassLine nearest = null;
                float minDist = float.MaxValue;
                foreach (MassLine line in parcel.Lines)
                {
                    float dist = Math.Abs(-(shape.X - line.Point1.X) * (float)Math.Sin(line.Dir) + (shape.Y - line.Point1.Y) * (float)Math.Cos(line.Dir));
                    if (dist < minDist)
                    {
                        minDist = dist;
                        nearest = line;
                    }
                }

                // The smallest turn, within a quarter turn, that reaches one of the steps.
                double turn = double.MaxValue;
                foreach (int step in steps)
                {
                    double d = nearest.Dir + step * Math.PI / 12 - shape.Rotation;
                    d -= Math.Round(d / (Math.PI / 2)) * Math.PI / 2;
                    if (Math.Abs(d) < Math.Abs(turn))
                    {
                        turn = d;
                    }
                }
                if (Math.Abs(turn) > Settings.NumericAngleThreshold)
                {
                    shape.Rotation = (float)(shape.Rotation + turn);
                    changed.Add(shape);
                }
            }
            return changed;
        }

        /// <summary>
        /// Moves each side of a rectangle onto the nearest parallel parcel line or side of another
        /// shape within SnapingThreshold, keeping the opposite side in place, unless the rectangle
        /// would then be longer than sizeMax.
        /// </summary>
        protected void Snap(MassBuilding building, MassShape shape, Parcel parcel)
        {
            MassRectangle rect = shape as MassRectangle;
            if (rect == null)
            {
                return;
            }
            List<MassLine> targets = new List<MassLine>(parcel.Lines);
            foreach (MassShape other in building.Shapes)
            {
                if (other != shape)
                {
                    targets.AddRange(other.GetLines());
                }
            }

            for (int k = 0; k < 4; k++)
            {
                MassLine side = rect.GetLines()[k];
                // The outline runs counter-clockwise, so the outward normal is the side's
                // direction turned clockwise.
                float nx = (float)Math.Sin(side.Dir);
                float ny = -(float)Math.Cos(side.Dir);
                float best = float.MaxValue;
                foreach (MassLine line in targets)
                {
                    if (MassLine.IsSameDirection(side, line))
                    {
                        float d = (line.Point1.X - side.Point1.X) * nx + (line.Point1.Y - side.Point1.Y) * ny;
                        if (Math.Abs(d) < Math.Abs(best))
                        {
                            best = d;
                        }
                    }
                }
                if (Math.Abs(best) <= Settings.NumericThreshold || Math.Abs(best) > SnapingThreshold)
                {
                    continue;
                }
                // Sides 0 and 2 bound Size2, sides 1 and 3 bound Size1.
                float size = (k % 2 == 0 ? rect.Size2 : rect.Size1) + best;
                if (size <= 0 || size > sizeMax)
                {
                    continue;
                }
                if (k % 2 == 0)
                {
                    rect.Size2 = size;
                }
                else
                {
                    rect.Size1 = size;
                }
                rect.X += best / 2 * nx;
                rect.Y += best / 2 * ny;
            }
        }

        public void SnapAll(MassBuilding building, Parcel parcel)
        {
            foreach (MassShape shape in building.Shapes)
            {
                Snap(building, shape, parcel);
            }
        }

        /// <summary>
        /// The weighted sum of the items' energies. The items' proposals go to specials, and their
        /// operation weights are added to weights.
        /// </summary>
        protected float CalEnergy(MassBuilding building, Parcel parcel, List<SpecialOperation> specials, float[] weights)
        {
            float energy = 0;
            for (int i = 0; i < Energies.Count; i++)
            {
                SpecialOperation operation;
                if (i < sws.Length)
                {
                    sws[i].Start();
                }
                energy += Energies[i].Calculate(building, parcel, out operation, weights) * Energies[i].Weight;
                if (i < sws.Length)
                {
                    sws[i].Stop();
                }
                if (operation != null)
                {
                    specials.Add(operation);
                }
            }
            return energy;
        }

        /// <summary>
        /// After a rollback, each item proposes again for the restored building.
        /// </summary>
        protected void ReProposal(MassBuilding building, Parcel parcel, List<SpecialOperation> specials, float[] weights)
        {
            foreach (EnergyItem item in Energies)
            {
                SpecialOperation operation;
                item.ReProposal(building, parcel, out operation, weights);
                if (operation != null)
                {
                    specials.Add(operation);
                }
            }
        }
    }
}
