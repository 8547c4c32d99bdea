/*
 * Scores a building's thickness: the gap between the edge pairs that ThicknessItem.FindPairs
 * returns on its boundary union. SetSample learns an allowed Min to Max band from a sample
 * building. Calculate penalizes each pair outside that band. It may also propose operation 1 on a
 * rectangle touching a pair that is too thick. Calculate first saves its previous candidates and
 * energy, so ReProposal can restore them and propose again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ILNumerics;
using ProceduralMass.Common;
using ProceduralMass.Mass;
using ProceduralMass.Mass.Shape;
using ProceduralMass.Variation.VariationItems;

namespace ProceduralMass.Variation.EnergyItems
{
    public class ThicknessEnergyItem:EnergyItem
    {
        /// <summary>
        /// oldE and oldCands hold the previous Calculate's result; newE and newCands hold the
        /// latest one.
        /// </summary>
        public float oldE;
        public float newE;
        private UnionShape UnionShape = new UnionShape();
        private BoundaryExpression BoundaryExpression = new BoundaryExpression();
        /// <summary>
        /// The allowed gap band; SetSample overwrites both values.
        /// </summary>
        public float Max { get; set; }
        public float Min { get; set; }
        public float BaseEnergy { get; set; }
        private Random rand = new Random();

        public List<MassShape> oldCands = new List<MassShape>();
        public List<MassShape> newCands = new List<MassShape>();

        /// <summary>
        /// Collects the gap of every pair across all boundary entries, then widens the range: Max
        /// is the largest gap times 1.2 and Min the smallest times 0.8. Example: gaps of 10 and 20
        /// give Min 8 and Max 24.
        /// </summary>
        public override void SetSample(MassBuilding sample, Parcel parcel)
        {
            UnionShape.Building = sample;
            var boundary = UnionShape.GetBoundaryUnion(false);
            Max = float.MinValue;
            Min = float.MaxValue;
            for (int i = 0; i < boundary.Count; i++)
            {
                var pairs = ThicknessItem.FindPairs(boundary[i]);
                foreach (var pair in pairs)
                {
                    // Each pair element holds a ring index and an edge start index; the modulo
                    // wraps the last edge back to vertex 0.
                    MassLine line1 = new MassLine(boundary[i].Item1[pair[0].Item1][pair[0].Item2], boundary[i].Item1[pair[0].Item1][(pair[0].Item2 + 1) % (boundary[i].Item1[pair[0].Item1].Length)]);
                    MassLine line2 = new MassLine(boundary[i].Item1[pair[1].Item1][pair[1].Item2], boundary[i].Item1[pair[1].Item1][(pair[1].Item2 + 1) % (boundary[i].Item1[pair[1].Item1].Length)]);
                    // Perpendicular distance from line2's first point to the line through line1,
                    // with Dir as line1's angle in radians. Example: with Dir 0 and line1 on the x
                    // axis, the point (5, 3) gives 3.
                    float dis = Math.Abs(-(line2.Point1.X - line1.Point1.X) * (float)Math.Sin(line1.Dir) + (line2.Point1.Y - line1.Point1.Y) * (float)Math.Cos(line1.Dir));

                    if (dis > Max)
                    { 
                        Max = dis;
                    }
                    if (dis < Min)
                    {
                        Min = dis;
                    }
                }
            }
            Max = Max * 1.2f;
            Min = Min * 0.8f;
        }

        public override float Calculate(MassBuilding building,Parcel parcel, out SimulatedAnnealing.SpecialOperation operation, float[] weights)
        {
            operation = null;
            // Saving first lets ReProposal undo this call, even when it returns early.
            oldCands = newCands;
            oldE = newE;

            if (building.Shapes.Count == 0)
            {
                return 0;
            }
            float E = 0.0f;
            UnionShape.Building = building;
            // Only the first boundary entry is scored, whereas SetSample reads all of them.
            var boundary = UnionShape.GetBoundaryUnion(true)[0];
            float Max_Tmp = 0f;

            var pairs = ThicknessItem.FindPairs(boundary);

            foreach (var pair in pairs)
            {
                MassLine line1 = new MassLine(boundary.Item1[pair[0].Item1][pair[0].Item2], boundary.Item1[pair[0].Item1][(pair[0].Item2 + 1) % (boundary.Item1[pair[0].Item1].Length)]);
                MassLine line2 = new MassLine(boundary.Item1[pair[1].Item1][pair[1].Item2], boundary.Item1[pair[1].Item1][(pair[1].Item2 + 1) % (boundary.Item1[pair[1].Item1].Length)]);
                float diss = Math.Abs(-(line2.Point1.X - line1.Point1.X) * (float)Math.Sin(line1.Dir) + (line2.Point1.Y - line1.Point1.Y) * (float)Math.Cos(line1.Dir));

                if (diss > Max)
                {
                    E += diss - Max;
                    // Candidates are rebuilt only when diss exceeds twice Max_Tmp; Max_Tmp then
                    // becomes diss minus its old value. Example: gaps of 10, 15 and 25 rebuild at
                    // 10 (Max_Tmp 10), skip 15, and rebuild at 25 (Max_Tmp 15). Without a rebuild,
                    // newCands keeps the previous list.
                    float k = diss - Max_Tmp;
                    if (k > Max_Tmp)
                    {
                        Max_Tmp = k;
                        newCands = new List<MassShape>();
                        foreach (var shape in building.Shapes)
                        {
                            if (shape is MassRectangle)
                            {
                                var lines = shape.GetLines();
                                foreach (var line in lines)
                                {
                                    bool acr;
                                    // Only a MassRectangle with an edge overlapping either edge of
                                    // the pair becomes a candidate.
                                    if (MassLine.IsOverlapped(line, line1, out acr) || MassLine.IsOverlapped(line, line2, out acr))
                                    {
                                        newCands.Add(shape);
                                        break;
                                    }
                                }
                            }
                        }
                        if (newCands.Count > 0)
                        {
                            operation = new SimulatedAnnealing.SpecialOperation();
                            operation.OP = 1;
                            operation.Index = building.Shapes.IndexOf(newCands[rand.Next(newCands.Count)]);
                        }
                    }
                    
                }
                else if (diss < Min)
                {
                    E += Min - diss;
                }
            }
            // With no pairs, 0/0 gives NaN, which fails E > 0, so 0 is returned.
            E = E / pairs.Count;
            // When the result is 0, newE keeps its earlier value.
            if (E > 0)
            {
                // Dividing by the square root of the parcel area relates the gap excess to the
                // parcel's size before BaseEnergy is added.
                var newE = BaseEnergy + E / (float)Math.Sqrt(parcel.Area());
                this.newE = newE;
                if (operation != null)
                {
                    operation.Weight = newE * Weight;
                }
                return newE;
            }
            else
                return 0;
        }

        /// <summary>
        /// Restores what the last Calculate saved and proposes operation 1 on a rectangle from that
        /// set, picked at random.
        /// </summary>
        public override void ReProposal(MassBuilding building, Parcel parcel, out SimulatedAnnealing.SpecialOperation operation, float[] weights)
        {
            operation = null;
            newCands = oldCands;
            newE = oldE;
            if (newCands.Count > 0)
            {
                operation = new SimulatedAnnealing.SpecialOperation();
                operation.OP = 1;
                MassShape shape = newCands[rand.Next(newCands.Count)];
                for (int j = 0; j < building.Shapes.Count; j++)
                {
                    // A candidate may not be one of this building's objects, so it is matched by
                    // X, Y, Size1 and Size2 within Settings.NumericThreshold.
                    if (Math.Abs(building.Shapes[j].X - shape.X) <= Settings.NumericThreshold && Math.Abs(building.Shapes[j].Y - shape.Y) <= Settings.NumericThreshold && Math.Abs(((MassRectangle)building.Shapes[j]).Size1 - ((MassRectangle)shape).Size1) <= Settings.NumericThreshold && Math.Abs(((MassRectangle)building.Shapes[j]).Size2 - ((MassRectangle)shape).Size2) <= Settings.NumericThreshold)
                    {
                        operation.Index = j;
                        break;
                    }
                }
                operation.Weight = newE * Weight;
            }
        }
    }
}
