using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using ProceduralMass.Mass;
using ProceduralMass.Mass.Shape;
using ProceduralMass.Utility;

namespace ProceduralMass.Variation
{
    /// <summary>
    /// The random generator that came before SimulatedAnnealing. Rectangles are drawn from the
    /// statistics of a sample building, and random changes (add, delete, move, scale) are kept by
    /// the Metropolis rule on Energy: against the sample alone, on a parcel, or on several parcels
    /// with the neighbour terms.
    /// </summary>
    public class ShapeRandomGenerator
    {
        /// <summary>
        /// A run stops once the energy per building falls below this: against the sample alone,
        /// and on parcels, where Calculate3 adds the coverage, alignment and street terms.
        /// </summary>
        private const float GoalEnergy = 0.02f;
        private const float GoalEnergyParcel = 0.05f;
        private const int MaxStep = 3000;
        /// <summary>
        /// Energy of an empty building on its parcel, as Energy.Calculate4 scores it.
        /// </summary>
        private const float EmptyEnergy = 10;

        public Random rand = new Random();

        /// <summary>
        /// After each change, a rectangle side closer than this to a parallel side of another shape
        /// or to a parcel line is moved onto it; 0 turns snapping off.
        /// </summary>
        public float SnapingThreshold = 0.1f;

        /// <summary>
        /// Steps the last annealing run took.
        /// </summary>
        public int StepCount { get; protected set; }

        private Energy energy = new Energy();
        private MassBuilding sample;
        private float sizeAvg, sizeMax, sizeMin;
        private float fAvg, fMax, fMin;
        private float floorHeight;
        private Color color;
        private List<float> rotations = new List<float>();
        // Snap is SimulatedAnnealing's: a side moves onto a line within SnapingThreshold unless the
        // rectangle would then be longer than the sample's largest side.
        private SimulatedAnnealing snapper = new SimulatedAnnealing();

        /// <summary>
        /// Use the building as a sample
        /// </summary>
        public void SetSample(MassBuilding building)
        {
            sample = building;
            energy.SetSample(building);

            List<float> listSize = new List<float>();
            foreach (MassShape shape in building.Shapes)
            {
                listSize.Add(shape.Scaling.X);
                listSize.Add(shape.Scaling.Y);
            }
            sizeAvg = listSize.Average();
            sizeMax = listSize.Max();
            sizeMin = listSize.Min();

            fAvg = (float)building.Shapes.Average(s => s.Floors);
            fMax = building.Shapes.Max(s => s.Floors);
            fMin = building.Shapes.Min(s => s.Floors);
            floorHeight = building.Shapes[0].Height / building.Shapes[0].Floors;
            color = building.Shapes[0].Color;
            rotations = building.Shapes.Select(s => s.Rotation).ToList();
        }

        /// <summary>
        /// A building of as many rectangles as the sample: the first at the sample's centre, each
        /// next one turned as and set against a random side of one already placed.
        /// </summary>
        public MassBuilding Generate()
        {
            MassBuilding building = new MassBuilding();
            for (int i = 0; i < sample.Shapes.Count; i++)
            {
                MassRectangle shape = GenerateShape(null);
                if (i == 0)
                {
                    shape.X = (sample.XMin + sample.XMax) / 2;
                    shape.Y = (sample.YMin + sample.YMax) / 2;
                }
                else
                {
                    MassRectangle other = (MassRectangle)building.Shapes[rand.Next(building.Shapes.Count)];
                    shape.Rotation = other.Rotation;
                    // Sides 0 to 3 of the other face -y, +x, +y and -x in its own axes; the new
                    // rectangle lies outside that side, shifted along it by up to half its length.
                    int side = rand.Next(4);
                    float along = (float)(rand.NextDouble() - 0.5) * (side % 2 == 0 ? other.Size1 : other.Size2);
                    float across = side % 2 == 0 ? (other.Size2 + shape.Size2) / 2 : (other.Size1 + shape.Size1) / 2;
                    float dx = side % 2 == 0 ? along : (side == 1 ? across : -across);
                    float dy = side % 2 == 1 ? along : (side == 2 ? across : -across);
                    float cos = (float)Math.Cos(other.Rotation), sin = (float)Math.Sin(other.Rotation);
                    shape.X = other.X + dx * cos - dy * sin;
                    shape.Y = other.Y + dx * sin + dy * cos;
                }
                building.AddShape(shape);
            }
            return building;
        }

        /// <summary>
        /// Generate's building, annealed toward the sample by Energy.Calculate. It is returned
        /// also when the step limit ends the run.
        /// </summary>
        public MassBuilding Generate2()
        {
            MassBuilding building = Generate();
            energy.SetBuilding(building);
            Anneal(new List<MassBuilding> { building }, null, () => energy.Calculate(), GoalEnergy);
            return building;
        }

        /// <summary>
        /// A building grown on the parcel by Energy.Calculate3; null when the step limit ends the
        /// run first.
        /// </summary>
        public MassBuilding Generate3(Parcel parcel)
        {
            MassBuilding building = new MassBuilding();
            energy.SetBuilding(building);
            Tuple<PointF[][], bool[]> outline = null;
            bool done = Anneal(new List<MassBuilding> { building }, new List<Parcel> { parcel },
                () => building.Shapes.Count == 0 ? EmptyEnergy : energy.Calculate3(parcel, ref outline), GoalEnergyParcel);
            return done ? building : null;
        }

        /// <summary>
        /// One building per parcel, grown together by Energy.Calculate4 with the neighbour terms of
        /// the parcels that share boundary lines; null when the step limit ends the run first.
        /// </summary>
        public List<MassBuilding> Generate4(List<Parcel> parcels)
        {
            List<NeighborParcel> neighbors = new List<NeighborParcel>();
            for (int i = 0; i < parcels.Count; i++)
            {
                for (int j = i + 1; j < parcels.Count; j++)
                {
                    NeighborParcel np = new NeighborParcel { Index1 = i, Index2 = j };
                    foreach (MassLine line1 in parcels[i].Lines)
                    {
                        foreach (MassLine line2 in parcels[j].Lines)
                        {
                            MassLine shared = MassLine.IntersectLine(line1, line2, false);
                            if (shared != null)
                            {
                                np.Lines.Add(shared);
                            }
                        }
                    }
                    if (np.Lines.Count > 0)
                    {
                        neighbors.Add(np);
                    }
                }
            }

            List<MassBuilding> buildings = parcels.Select(p => new MassBuilding()).ToList();
            energy.SetBuildings(buildings);
            return Anneal(buildings, parcels, () => energy.Calculate4(parcels, neighbors), GoalEnergyParcel) ? buildings : null;
        }

        /// <summary>
        /// Each step adds, deletes, moves or scales one rectangle of a random building (an empty
        /// building can only add, the last rectangle is never deleted), snaps it, and keeps the
        /// change by the Metropolis rule. An infinite energy (a shape off its parcel) is always
        /// undone. True once the energy per building is below goal, false after MaxStep steps.
        /// </summary>
        private bool Anneal(List<MassBuilding> buildings, List<Parcel> parcels, Func<float> calculate, float goal)
        {
            snapper.SnapingThreshold = SnapingThreshold;
            snapper.sizeMax = sizeMax;

            float eCur = calculate();
            float T = 0.05f;
            for (StepCount = 0; StepCount < MaxStep; StepCount++)
            {
                if (eCur < goal * buildings.Count)
                {
                    return true;
                }

                int index = rand.Next(buildings.Count);
                MassBuilding building = buildings[index];
                Parcel parcel = parcels == null ? null : parcels[index];

                // Snapshot for the rollback: snapping may move the other shapes too.
                float[,] shapeTmp = new float[building.Shapes.Count, 4];
                for (int i = 0; i < building.Shapes.Count; i++)
                {
                    MassRectangle rec = (MassRectangle)building.Shapes[i];
                    shapeTmp[i, 0] = rec.X;
                    shapeTmp[i, 1] = rec.Y;
                    shapeTmp[i, 2] = rec.Size1;
                    shapeTmp[i, 3] = rec.Size2;
                }

                int op = building.Shapes.Count == 0 ? 0 : rand.Next(4);
                if (op == 1 && building.Shapes.Count == 1)
                {
                    op = 2;
                }
                int roleIndex = building.Shapes.Count == 0 ? -1 : rand.Next(building.Shapes.Count);
                MassRectangle shape = roleIndex < 0 ? null : (MassRectangle)building.Shapes[roleIndex];
                switch (op)
                {
                    // add
                    case 0:
                        shape = GenerateShape(parcel);
                        building.AddShape(shape);
                        break;
                    // delete
                    case 1:
                        building.RemoveShape(shape);
                        break;
                    // move by a normal draw of half the average size
                    case 2:
                        if (rand.Next(2) == 0)
                        {
                            shape.X += (float)RandomGenerator.RandomNormal() * sizeAvg / 2;
                        }
                        else
                        {
                            shape.Y += (float)RandomGenerator.RandomNormal() * sizeAvg / 2;
                        }
                        break;
                    // scale
                    case 3:
                        if (rand.Next(2) == 0)
                        {
                            shape.Size1 = GenerateSize();
                        }
                        else
                        {
                            shape.Size2 = GenerateSize();
                        }
                        break;
                }
                if (SnapingThreshold > 0)
                {
                    snapper.SnapAll(building, parcel ?? new Parcel());
                }

                float e = calculate();
                if (e <= eCur || (!float.IsInfinity(e) && rand.NextDouble() < Math.Exp((eCur - e) / T)))
                {
                    eCur = e;
                }
                else
                {
                    // rollback
                    if (op == 0)
                    {
                        building.RemoveShape(shape);
                    }
                    else if (op == 1)
                    {
                        building.InsertShape(roleIndex, shape);
                    }
                    for (int i = 0; i < building.Shapes.Count; i++)
                    {
                        MassRectangle tmp = (MassRectangle)building.Shapes[i];
                        tmp.X = shapeTmp[i, 0];
                        tmp.Y = shapeTmp[i, 1];
                        tmp.Size1 = shapeTmp[i, 2];
                        tmp.Size2 = shapeTmp[i, 3];
                    }
                }
                T *= 0.999f;
            }
            return eCur < goal * buildings.Count;
        }

        /// <summary>
        /// A rectangle of the sample's sizes and floors at a random point of the parcel's bounds,
        /// along one of its edge directions, or without a parcel of the sample's bounds, turned as
        /// one of its shapes.
        /// </summary>
        private MassRectangle GenerateShape(Parcel parcel)
        {
            MassRectangle shape = (MassRectangle)MassShape.Create(MassShapeType.Rectangle);

            float xMin = parcel == null ? sample.XMin : parcel.XMin;
            float xMax = parcel == null ? sample.XMax : parcel.XMax;
            float yMin = parcel == null ? sample.YMin : parcel.YMin;
            float yMax = parcel == null ? sample.YMax : parcel.YMax;
            shape.X = (float)(rand.NextDouble() * (xMax - xMin) + xMin);
            shape.Y = (float)(rand.NextDouble() * (yMax - yMin) + yMin);
            if (parcel == null)
            {
                shape.Rotation = rotations[rand.Next(rotations.Count)];
            }
            else
            {
                List<float> angles = parcel.GetAngles();
                shape.Rotation = angles[rand.Next(angles.Count)];
            }

            shape.Floors = (int)Math.Round(RandomGenerator.RandomMMM(fAvg, fMin, fMax, 2));
            shape.Z = 0;
            shape.Height = shape.Floors * floorHeight;
            shape.Color = color;
            shape.Size1 = GenerateSize();
            shape.Size2 = GenerateSize();
            return shape;
        }

        private float GenerateSize()
        {
            return (float)RandomGenerator.RandomMMM(sizeAvg, sizeMin, sizeMax, 2);
        }
    }
}
