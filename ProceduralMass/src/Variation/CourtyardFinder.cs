using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ProceduralMass.Mass;

namespace ProceduralMass.Variation
{
    /// <summary>
    /// Finds the courtyards of a building's ground-floor outline: the holes of the outline, which
    /// are closed, and the pockets where the outline turns away from its convex hull for three
    /// edges or more, which are open on the hull side.
    /// </summary>
    public class CourtyardFinder
    {
        /// <summary>
        /// Each courtyard is its outline and whether it is closed. A closed one is a hole loop. An
        /// open one runs along the building from one hull corner to the next, and the edge back
        /// from its last point to its first is the open side.
        /// </summary>
        public static List<Tuple<List<PointF>, bool>> Find(MassBuilding building)
        {
            var result = new List<Tuple<List<PointF>, bool>>();
            var boundary = new UnionShape { Building = building }.GetBoundaryUnion(true);
            if (boundary.Count == 0)
            {
                return result;
            }
            for (int i = 0; i < boundary[0].Item1.Length; i++)
            {
                if (boundary[0].Item2[i])
                {
                    result.Add(new Tuple<List<PointF>, bool>(boundary[0].Item1[i].ToList(), true));
                }
                else
                {
                    result.AddRange(FindPockets(boundary[0].Item1[i]));
                }
            }
            return result;
        }

        private static List<Tuple<List<PointF>, bool>> FindPockets(PointF[] outline)
        {
            var result = new List<Tuple<List<PointF>, bool>>();
            List<PointF> hull = ConvexHull(outline);
            int n = outline.Length;
            bool[] onHull = new bool[n];
            int start = -1;
            for (int j = 0; j < n; j++)
            {
                for (int k = 0; k < hull.Count; k++)
                {
                    if (new MassLine(hull[k], hull[(k + 1) % hull.Count]).IsInside(outline[j]))
                    {
                        onHull[j] = true;
                        start = j;
                        break;
                    }
                }
            }
            if (start < 0)
            {
                return result;
            }

            // Every run of corners off the hull, with the hull corners on both sides of it.
            var chain = new List<PointF> { outline[start] };
            for (int j = 1; j <= n; j++)
            {
                int idx = (start + j) % n;
                chain.Add(outline[idx]);
                if (onHull[idx])
                {
                    // A run of two corners or more gives three edges or more.
                    if (chain.Count >= 4)
                    {
                        result.Add(new Tuple<List<PointF>, bool>(chain, false));
                    }
                    chain = new List<PointF> { outline[idx] };
                }
            }
            return result;
        }

        /// <summary>
        /// Monotone chain; counter-clockwise, without collinear points.
        /// </summary>
        private static List<PointF> ConvexHull(PointF[] points)
        {
            var sorted = points.OrderBy(p => p.X).ThenBy(p => p.Y).ToList();
            var hull = new List<PointF>();
            for (int pass = 0; pass < 2; pass++)
            {
                int bottom = hull.Count;
                foreach (PointF p in sorted)
                {
                    while (hull.Count >= bottom + 2 && Cross(hull[hull.Count - 2], hull[hull.Count - 1], p) <= 0)
                    {
                        hull.RemoveAt(hull.Count - 1);
                    }
                    hull.Add(p);
                }
                hull.RemoveAt(hull.Count - 1);
                sorted.Reverse();
            }
            return hull;
        }

        private static float Cross(PointF o, PointF a, PointF b)
        {
            return (a.X - o.X) * (b.Y - o.Y) - (a.Y - o.Y) * (b.X - o.X);
        }
    }
}
