/*
 * Measures how different mass buildings are and picks subsets of them. Distance unions each
 * building's boundary and fills a matrix with summed XOR areas. Cluster passes that matrix to a
 * SMACOF solver and returns the solver's coordinates X. The Sample overloads pick indices that lie
 * far apart, working either from those coordinates or from the matrix itself. SampleSimilar grows
 * a set of indices that lie close together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProceduralMass.Optimization;
using System.Drawing;
using ProceduralMass.Utility.Geometry;
using ProceduralMass.Mass;
using System.Threading.Tasks;

namespace ProceduralMass.Variation
{
    public static class ClusterVariation
    {
        /// <summary>
        /// One solver serves every Cluster call; each call overwrites Dissimilarity before Solve.
        /// </summary>
        private static SMACOF smacof = new SMACOF();

        public static double[,] Cluster(MassBuilding[] buildings)
        {
            var matrix = Distance(buildings);

            smacof.Dissimilarity = matrix;
            smacof.Solve();
            return smacof.X;
        }

        private static Random rand = new Random();
        /// <summary>
        /// Runs two parallel passes. First, each building's boundary union goes into its own slot
        /// of boundarys. Then each pair with j &gt; i is scored once by Diff, so only cells above
        /// the diagonal are written.
        /// </summary>
        public static PSymmMatrix Distance(MassBuilding[] buildings)
        {
            int count = 0;
            PSymmMatrix dis = new PSymmMatrix(buildings.Length);
            List<Tuple<PointF[][], bool[]>>[] boundarys = new List<Tuple<PointF[][], bool[]>>[buildings.Length];
            Parallel.For(0, buildings.Length,i =>
                {
                    // Each iteration gets a fresh UnionShape, so parallel iterations never share
                    // one Building.
                    UnionShape UnionShape = new UnionShape();
                    UnionShape.Building = buildings[i];
                    boundarys[i] = UnionShape.GetBoundaryUnion(false);
                    count++;
                });

            count = 0;
            Parallel.For(0, buildings.Length, i =>
                { 
                    Parallel.For(i + 1, buildings.Length, j => 
                    {
                        dis[i,j] = Diff(boundarys[i],boundarys[j]);
                        count++;
                    });
                });
            
            return dis;
        }

        public static float Diff(MassBuilding building1, MassBuilding building2)
        {
            UnionShape UnionShape1 = new UnionShape();
            UnionShape UnionShape2 = new UnionShape();
            UnionShape1.Building = building1;
            UnionShape2.Building = building2;
            var boundary1 = UnionShape1.GetBoundaryUnion(false);
            var boundary2 = UnionShape2.GetBoundaryUnion(false);
            float diff = 0;

            for (int i = 0; i < Math.Max(boundary1.Count, boundary2.Count); i++)
            {
                if(i >= boundary1.Count)
                {
                    diff += Area.CalArea(boundary2[i].Item1, boundary2[i].Item2);
                }
                else if (i >= boundary2.Count)
                {
                    diff += Area.CalArea(boundary1[i].Item1, boundary1[i].Item2);
                }
                else
                {
                    var dif = BooleanShape.XorPolygon(boundary1[i], boundary2[i]);
                    diff += Area.CalArea(dif.Item1, dif.Item2);
                }
            }
            return diff;
        }

        /// <summary>
        /// Sums the XOR area of boundary entries that match by index, and adds the full area of any
        /// entry without a partner. Example: lists of 2 and 3 entries give the XOR areas for
        /// entries 0 and 1, plus the whole area of entry 2 of the longer list. The other Diff
        /// overload scores the same way but builds both unions itself.
        /// </summary>
        public static float Diff(List<Tuple<PointF[][], bool[]>> boundary1, List<Tuple<PointF[][], bool[]>> boundary2)
        {
            float diff = 0;

            for (int i = 0; i < Math.Max(boundary1.Count, boundary2.Count); i++)
            {
                if (i >= boundary1.Count)
                {
                    diff += Area.CalArea(boundary2[i].Item1, boundary2[i].Item2);
                }
                else if (i >= boundary2.Count)
                {
                    diff += Area.CalArea(boundary1[i].Item1, boundary1[i].Item2);
                }
                else
                {
                    var dif = BooleanShape.XorPolygon(boundary1[i], boundary2[i]);
                    diff += Area.CalArea(dif.Item1, dif.Item2);
                    
                }
            }
            return diff;
        }

        /// <summary>
        /// Farthest-point sampling on columns 0 and 1 of pos. The first row is random. Each next
        /// row is the one whose smallest squared distance to the chosen rows is largest. Example:
        /// rows (0,0), (3,0) and (0,1), starting at 0, pick row 1 (9 beats 1), then row 2 (its
        /// minimum is 1). num must be at least 1.
        /// </summary>
        public static int[] Sample(double[,] pos, int num)
        {
            int[] indices = new int[num];

            indices[0] = rand.Next(pos.GetLength(0));
            for (int i = 1; i < num; i++)
            {
                int outIdx = -1;
                double m = 0;
                for (int j = 0; j < pos.GetLength(0); j++)
                {
                    double a = double.MaxValue;
                    for (int k = 0; k < i; k++)
                    {
                        double dx = pos[j, 0] - pos[indices[k], 0];
                        double dy = pos[j, 1] - pos[indices[k], 1];
                        double d = dx * dx + dy * dy;
                        if (d < a) { a = d; }
                    }

                    // Because the test is a strict > and m starts at 0, a row at distance 0 is
                    // never picked, so chosen rows don't repeat. If no row has a positive
                    // distance, the entry stays -1.
                    if (a > m) { outIdx = j; m = a; }
                }
                indices[i] = outIdx;
            }
            return indices;
        }
        /// <summary>
        /// Uses the same farthest-point rule, but reads dissimilarities from matrix. A negative
        /// start makes the first index random.
        /// </summary>
        public static int[] Sample(PSymmMatrix matrix, int num, int start = -1)
        {
            int[] indices = new int[num];

            if (start < 0)
            {
                start = rand.Next(matrix.N);
            }
            indices[0] = start;
            for (int i = 1; i < num; i++)
            {
                int outIdx = -1;
                double m = 0;
                for (int j = 0; j < matrix.N; j++)
                {
                    double min = double.MaxValue;
                    for (int k = 0; k < i; k++)
                    {
                        if (matrix[j, indices[k]] < min)
                        {
                            min = matrix[j, indices[k]];
                        }
                    }
                    if (min > m) { outIdx = j; m = min; }
                }
                indices[i] = outIdx;
            }
            return indices;
        }
        /// <summary>
        /// Grows a close-knit group. Without starts, slots 0 and 1 get the closest pair, so num
        /// must be at least 2. Otherwise the starts fill the first slots, so there must be no more
        /// of them than num. Each later step adds the unchosen index with the smallest
        /// dissimilarity to any chosen one.
        /// </summary>
        public static int[] SampleSimilar(PSymmMatrix matrix, int num, params int[] starts)
        {
            int[] indices = new int[num];
            if (starts.Length == 0)
            {
                double dis = double.MaxValue;
                for (int i = 0; i < matrix.N; i++)
                {
                    for (int j = i + 1; j < matrix.N; j++)
                    {
                        if (matrix[i, j] < dis)
                        {
                            indices[0] = i;
                            indices[1] = j;
                            dis = matrix[i, j];
                        }
                    }
                }
            }
            else
            {
                for (int i = 0; i < starts.Length; i++)
                {
                    indices[i] = starts[i];
                }
            }
            for (int i = (starts.Length == 0 ? 2 : starts.Length); i < num; i++)
            {
                int outIdx = -1;
                // dis is reset once per step, not once per candidate, so each step finds the
                // minimum over all unchosen j and chosen k.
                double dis = double.MaxValue;
                for (int j = 0; j < matrix.N; j++)
                {
                    bool flag =false;
                    for (int k = 0; k < i; k++)
                    {
                        if (j == indices[k])
                        {
                            flag = true;
                            break;
                        }
                    }
                    if(!flag)
                    {
                        for (int k = 0; k < i; k++)
                        {
                            if (matrix[j, indices[k]] < dis)
                            {
                                dis = matrix[j, indices[k]];
                                outIdx = j;
                            }
                        }
                    }
                }
                indices[i] = outIdx;
            }
            return indices;
        }
    }
}
