/*
 * Measures, per floor slab, how far the side area h·perimeter of each footprint piece exceeds
 * 4·Ratio·area, sums only the positive excesses and divides by the total side area.
 * GenerateExpression builds this as a quadratic expression through BoundaryExpression, and
 * CalCurrentValue computes it numerically when ForceRealValue is set. Both regroup the union
 * boundary's loops into outer loops with their holes. Each piece's height comes from the tallest
 * shape positioned inside it. The UnionShape and BoundaryExpression fields are reused, with
 * Building assigned at the start of each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using ProceduralMass.Mass;
using ProceduralMass.Utility.Geometry;
using ProceduralMass.Optimization;

namespace ProceduralMass.Variation.VariationItems
{
    public class HeightRatioItem : VariationItem
    {
        #region Properties
        /// <summary>
        /// For a square of side a, h·4a &gt; 4·Ratio·a² holds exactly when h/a &gt; Ratio, so Ratio
        /// acts as a height-to-width threshold.
        /// </summary>
        public float Ratio { get; set; }
        #endregion


        private UnionShape UnionShape = new UnionShape();
        private BoundaryExpression BoundaryExpression = new BoundaryExpression();
        #region Methods
        /// <summary>
        /// Whether a piece contributes is decided from the current numeric geometry, while what it
        /// contributes is symbolic, so the chosen set of pieces is fixed until this runs again.
        /// Expressions and VariableIndices end up with one entry each.
        /// </summary>
        public void GenerateExpression()
        {
            UnionShape.Building = Building;
            List<Tuple<PointF[][], bool[]>> boundary = UnionShape.GetBoundaryUnion(false);

            BoundaryExpression.Building = Building;

            QuadraticExpression exp = new QuadraticExpression(0);

            List<int> floors = GetFloors();

            int lastFloor = 0;
            float area = 0;

            foreach (int floor in floors)
            {
                List<Tuple<PointF[][], bool[]>> ss = new List<Tuple<PointF[][], bool[]>>();

                List<Tuple<List<PointF[]>, List<bool>>> tt = new List<Tuple<List<PointF[]>, List<bool>>>();
                List<PointF[]> ps = new List<PointF[]>();
                // Loops flagged true go into ps, and each loop flagged false starts a group in tt.
                // This matches IsPointInShape(point, shape), which treats flagged loops as
                // excluded.
                for (int i = 0; i < boundary[floor - 1].Item2.Length; i++)
                {
                    if (boundary[floor - 1].Item2[i])
                        ps.Add(boundary[floor - 1].Item1[i]);
                    else
                        tt.Add(new Tuple<List<PointF[]>, List<bool>>(new List<PointF[]>() { boundary[floor - 1].Item1[i] }, new List<bool>() { false }));
                }

                // Each flagged loop joins the first group whose outer loop contains its first
                // vertex. A loop that lies in no group is dropped.
                foreach (PointF[] p in ps)
                {
                    foreach (Tuple<List<PointF[]>, List<bool>> t in tt)
                    {
                        if (IsPointInShape(p[0], t.Item1[0]))
                        {
                            t.Item1.Add(p);
                            t.Item2.Add(true);
                            break;
                        }
                    }
                }

                foreach (Tuple<List<PointF[]>, List<bool>> t in tt)
                {
                    ss.Add(new Tuple<PointF[][], bool[]>(t.Item1.ToArray(), t.Item2.ToArray()));
                }

                foreach (Tuple<PointF[][], bool[]> s in ss)
                {
                    // Raised only by taller shapes whose (X, Y) lies inside the piece, so it ends
                    // at the largest such floor count. With floor 3 and shapes at 5 and 7 inside
                    // the piece, it ends at 7.
                    int totalLevel = floor;

                    foreach (MassShape shp in Building.Shapes)
                    {
                        if (shp.Floors > totalLevel)
                        {
                            if (IsPointInShape(new PointF(shp.X, shp.Y), s))
                                totalLevel = shp.Floors;
                        }
                    }

                    // Height per floor comes from Shapes[0]. With Height 30, Floors 10, totalLevel
                    // 5 and lastFloor 2, h = 3·30/10 = 9.
                    float h = (totalLevel - lastFloor) * Building.Shapes[0].Height / Building.Shapes[0].Floors;
                    float val = h * Perimeter.CalPerimeter(s.Item1, s.Item2) - 4 * Ratio * Area.CalArea(s.Item1, s.Item2);
                    if (val > 0)
                    {
                        // AnalyseBoundary has to run after Boundary is set and before Area and
                        // Perimeter are read.
                        BoundaryExpression.Boundary = s;
                        BoundaryExpression.HasExternalShape = false;
                        BoundaryExpression.AnalyseBoundary();

                        QuadraticExpression area2 = BoundaryExpression.Area();
                        QuadraticExpression perim2 = BoundaryExpression.Perimeter(false, true);
                        exp += perim2 * h - area2 * (4 * Ratio);
                    }

                    // The denominator includes every piece, even those with no excess, so the
                    // result is a share of the total side area.
                    area += h * Perimeter.CalPerimeter(s.Item1, s.Item2);
                }

                lastFloor = floor;
            }

            exp = exp / area;

            if (Expressions == null)
                Expressions = new List<QuadraticConstraint>();
            Expressions.Clear();
            if (VariableIndices == null)
                VariableIndices = new List<int[]>();
            VariableIndices.Clear();

            Expressions.Add(exp.Expression);
            VariableIndices.Add(exp.VariableIndices);
        }

        /// <summary>
        /// A numeric mirror of GenerateExpression. For a 10×10 square with h = 6 and Ratio = 0.5,
        /// it gives 240 − 200 = 40 over 240, about 0.167.
        /// </summary>
        public override List<float> CalCurrentValue()
        {
            if (!ForceRealValue)
                return base.CalCurrentValue();

            UnionShape.Building = Building;
            List<Tuple<PointF[][], bool[]>> boundary = UnionShape.GetBoundaryUnion(false);

            float result = 0;

            List<int> floors = GetFloors();

            int lastFloor = 0;
            float area = 0;

            foreach (int floor in floors)
            {
                List<Tuple<PointF[][], bool[]>> ss = new List<Tuple<PointF[][], bool[]>>();

                List<Tuple<List<PointF[]>, List<bool>>> tt = new List<Tuple<List<PointF[]>, List<bool>>>();
                List<PointF[]> ps = new List<PointF[]>();
                for (int i = 0; i < boundary[floor - 1].Item2.Length; i++)
                {
                    if (boundary[floor - 1].Item2[i])
                        ps.Add(boundary[floor - 1].Item1[i]);
                    else
                        tt.Add(new Tuple<List<PointF[]>, List<bool>>(new List<PointF[]>() { boundary[floor - 1].Item1[i] }, new List<bool>() { false }));
                }

                foreach (PointF[] p in ps)
                {
                    foreach (Tuple<List<PointF[]>, List<bool>> t in tt)
                    {
                        if (IsPointInShape(p[0], t.Item1[0]))
                        {
                            t.Item1.Add(p);
                            t.Item2.Add(true);
                            break;
                        }
                    }
                }

                foreach (Tuple<List<PointF[]>, List<bool>> t in tt)
                {
                    ss.Add(new Tuple<PointF[][], bool[]>(t.Item1.ToArray(), t.Item2.ToArray()));
                }

                foreach (Tuple<PointF[][], bool[]> s in ss)
                {
                    int totalLevel = floor;

                    foreach (MassShape shp in Building.Shapes)
                    {
                        if (shp.Floors > totalLevel)
                        {
                            if (IsPointInShape(new PointF(shp.X, shp.Y), s))
                                totalLevel = shp.Floors;
                        }
                    }

                    float h = (totalLevel - lastFloor) * Building.Shapes[0].Height / Building.Shapes[0].Floors;
                    float val = h * Perimeter.CalPerimeter(s.Item1, s.Item2) - 4 * Ratio * Area.CalArea(s.Item1, s.Item2);
                    if (val > 0)
                    {
                        result += val;
                    }

                    area += h * Perimeter.CalPerimeter(s.Item1, s.Item2);
                }

                lastFloor = floor;
            }

            // With a total side area of zero, float division yields NaN or infinity.
            result /= area;

            return new List<float>() { result };
        }

        private List<int> GetFloors()
        {
            HashSet<int> dirs = new HashSet<int>();
            foreach (MassShape shape in Building.Shapes)
                dirs.Add(shape.Floors);

            List<int> result = new List<int>(dirs);
            result.Sort();

            return result;
        }

        /// <summary>
        /// Even-odd ray test: it counts edges crossed to the left of the point. The half-open Y
        /// comparison counts a shared vertex once and guarantees the divisor is nonzero. An empty
        /// vertex list returns false.
        /// </summary>
        public static bool IsPointInShape(PointF point, params PointF[] verts)
        {
            bool result = false;
            int j = verts.Length - 1;
            float x = point.X;
            float y = point.Y;

            for (int i = 0; i < verts.Length; i++)
            {
                PointF vert = verts[i];
                PointF lastVert = verts[j];
                if (vert.Y < y && lastVert.Y >= y || lastVert.Y < y && vert.Y >= y)
                {
                    if (vert.X + (y - vert.Y) / (lastVert.Y - vert.Y) * (lastVert.X - vert.X) < x)
                    {
                        result = !result;
                    }
                }
                j = i;
            }

            return result;
        }

        /// <summary>
        /// True only when the point lies inside every loop flagged false and outside every loop
        /// flagged true. A shape with no loops returns true.
        /// </summary>
        public static bool IsPointInShape(PointF point, Tuple<PointF[][], bool[]> shape)
        {
            for (int i = 0; i < shape.Item2.Length; i++)
            {
                if (IsPointInShape(point, shape.Item1[i]) == shape.Item2[i])
                    return false;
            }

            return true;
        }
        #endregion
    }
}
