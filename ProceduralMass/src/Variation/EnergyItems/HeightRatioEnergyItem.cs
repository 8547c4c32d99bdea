/*
 * Scores how tall each stacked block of a building is compared with its footprint. SetSample
 * measures a sample building and stores a limit in Ratio. Calculate then sums, for another
 * building, how far each block goes past that limit. Both passes walk the distinct floor counts
 * from low to high and take the union boundary rings at each level. They group each false-flagged
 * ring with the true-flagged rings found inside it and give each group the height added since the
 * previous level. The shared UnionShape is pointed at whichever building is being measured, so
 * SetSample must run before Calculate for Ratio to be meaningful.
 */
using ProceduralMass.Mass;
using ProceduralMass.Utility.Geometry;
using ProceduralMass.Variation.VariationItems;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace ProceduralMass.Variation.EnergyItems
{
    /// <summary>
    /// A sample clipper that limits the same height building.
    /// </summary>
    public class HeightRatioEnergyItem : EnergyItem
    {
        /// <summary>
        /// The maximum ratio of the same height objects.
        /// </summary>
        public float Ratio { get; set; }

        /// <summary>
        /// Shared by SetSample and Calculate, and each call sets its Building before reading the
        /// union boundaries.
        /// </summary>
        private UnionShape UnionShape = new UnionShape();

        /// <summary>
        /// Set sample by the existed building.
        /// </summary>
        public override void SetSample(MassBuilding sample, Parcel parcel)
        {
            
            UnionShape.Building = sample;
            var boundaries = UnionShape.GetBoundaryUnion();
            // Ratio is rebuilt as the largest value over all levels and groups. If there are no
            // groups it stays zero, and zero times 1.2 is still zero.
            Ratio = 0;
            var floors = GetFloors(sample);
            // Holds the previous distinct level, so each group's height counts only the floors
            // added since that level.
            int prevFloor = 0;
            foreach (var k in floors)
            {
                var groups = new List<Tuple<PointF[][], bool[]>>();
                var groups0 = new List<Tuple<List<PointF[]>, List<bool>>>();

                //we need to seperate the boundaries into several independent parts.
                var outers = new List<PointF[]>();
                // Boundaries for level k are read at index k−1. Each false-flagged ring starts a
                // new group, and true-flagged rings are gathered to be attached afterward.
                for (int i = 0; i < boundaries[k - 1].Item2.Length; i++)
                {
                    if (boundaries[k - 1].Item2[i])
                    {
                        outers.Add(boundaries[k - 1].Item1[i]);
                    }
                    else
                    {
                        groups0.Add(new Tuple<List<PointF[]>, List<bool>>(
                            new List<PointF[]>() { boundaries[k - 1].Item1[i] },
                            new List<bool>() { false }));
                    }
                }
                foreach (var outer in outers)
                {
                    foreach (var group in groups0)
                    {
                        // A true-flagged ring joins the first group whose first ring contains the
                        // ring's first vertex. A ring that lies in no group is left out of every
                        // group.
                        if (HeightRatioItem.IsPointInShape(outer[0], group.Item1[0]))
                        {
                            group.Item1.Add(outer);
                            group.Item2.Add(true);
                            break;
                        }
                    }
                }
                foreach (var group0 in groups0)
                {
                    groups.Add(new Tuple<PointF[][], bool[]>(group0.Item1.ToArray(), group0.Item2.ToArray()));
                }

                foreach (var group in groups)
                {
                    int floor = k;
                    // The group's top level is raised to the tallest shape whose X,Y point lies
                    // inside the group.
                    foreach (var shape in sample.Shapes)
                    {
                        if (shape.Floors > floor
                            && HeightRatioItem.IsPointInShape(new PointF(shape.X,shape.Y),group))
                        {
                            floor = shape.Floors;
                        }
                    }

                    // Per-floor height is taken from the first shape and multiplied by the floors
                    // added since the previous level. With levels 3 and 8 and a first shape of
                    // height 24 over 8 floors, a level-8 group counts (8−3)·3 = 15.
                    var height = (floor - prevFloor)*sample.Shapes[0].Height/sample.Shapes[0].Floors;

                    // For a square, height·perimeter/(4·area) equals height over side: side 10 and
                    // height 30 give 30·40/(4·100) = 3.
                    var ratio = height * Perimeter.CalPerimeter(group.Item1,group.Item2) / (4 * Area.CalArea(group.Item1, group.Item2));
                    if (ratio > Ratio)
                    {
                        Ratio = ratio;
                    }
                }
                prevFloor = k;
            }
            // The stored limit allows 20% above the sample's maximum, so 3 becomes 3.6.
            Ratio *= 1.2f;
        }
        /// <summary>
        /// Calculate the energy item value of a given state. The smaller the better,zero is ideal result.
        /// </summary>
        /// <param name="building">The current state</param>
        /// <param name="parcel"></param>
        /// <param name="operation">Returns a special operation,a null value indicates no such operation, usually returns null</param>
        /// <param name="weights">The shape weights of the shapes in current building. The weights sum to 1. </param>
        public override float Calculate(MassBuilding building, Parcel parcel,
          out SimulatedAnnealing.SpecialOperation operation,
          float[] weights)
        {
            operation = null;
            // With no shapes, the current Ratio is returned as the energy.
            if (building.Shapes.Count == 0)
            {
                return Ratio;
            }
            UnionShape.Building = building;
            var boundaries = UnionShape.GetBoundaryUnion();
            var energy = 0f;
            var floors = GetFloors(building);
            int prevFloor = 0;
            float sumWeight = 0;
            foreach (var k in floors)
            {
                var groups = new List<Tuple<PointF[][], bool[]>>();
                var groups0 = new List<Tuple<List<PointF[]>, List<bool>>>();
                var outers = new List<PointF[]>();

                for (int i = 0; i < boundaries[k - 1].Item2.Length; i++)
                {
                    if (boundaries[k - 1].Item2[i])
                    {
                        outers.Add(boundaries[k - 1].Item1[i]);
                    }
                    else
                    {
                        groups0.Add(new Tuple<List<PointF[]>, List<bool>>(
                            new List<PointF[]>() { boundaries[k - 1].Item1[i] },
                            new List<bool>() { false }));
                    }
                }
                foreach (var outer in outers)
                {
                    foreach (var group in groups0)
                    {
                        if (HeightRatioItem.IsPointInShape(outer[0], group.Item1[0]))
                        {
                            group.Item1.Add(outer);
                            group.Item2.Add(true);
                            break;
                        }
                    }
                }
                foreach (var group0 in groups0)
                {
                    groups.Add(new Tuple<PointF[][], bool[]>(group0.Item1.ToArray(), group0.Item2.ToArray()));
                }

                foreach (var group in groups)
                {
                    int floor = k;
                    foreach (var shape in building.Shapes)
                    {
                        if (shape.Floors > floor
                            && HeightRatioItem.IsPointInShape(new PointF(shape.X, shape.Y), group))
                        {
                            floor = shape.Floors;
                        }
                    }

                    var height = (floor - prevFloor) * building.Shapes[0].Height / building.Shapes[0].Floors;

                    // Uses the same test as SetSample, rearranged so there is no division by area,
                    // and only the excess counts. For example, side 10, height 40 and Ratio 3.6
                    // give 1600 − 1440 = 160.
                    var e = height * Perimeter.CalPerimeter(group.Item1,group.Item2) - 4 * Ratio * Area.CalArea(group.Item1, group.Item2);
                                

                    if (e > 0)
                    {
                        energy += e;
                    }
                    // Every group adds height·perimeter to the divisor whether or not it went past
                    // the limit. The returned energy is therefore the share of that total that is
                    // excess.
                    sumWeight += height * Perimeter.CalPerimeter(group.Item1, group.Item2);
                }
                prevFloor = k;
            }
            
            //normalize energy
            energy /= sumWeight;

            return energy;
        }

        /// <summary>
        /// Returns the distinct floor counts in ascending order; shapes with 5, 3, 5 and 8 floors
        /// give [3, 5, 8]. This order keeps prevFloor increasing in both passes.
        /// </summary>
        private static List<int> GetFloors(MassBuilding building)
        {
            var result = new HashSet<int>();
            foreach (var shape in building.Shapes)
            {
                result.Add(shape.Floors);
            }

            var sortResult = new List<int>(result);
            sortResult.Sort();
            return sortResult;
        }

        
    }
}
