/*
 * Works out what share of a stepped building's inner shadow areas is covered by shadows its own
 * walls cast, either as a quadratic expression over optimisation variables (GenerateExpression) or
 * as a number from the current geometry (CalCurrentValue). Both methods make the same two passes
 * over the per-floor union boundary. The first pass has every edge cast an outer shadow for each
 * distinct edge direction and files it under that direction. The second pass intersects each
 * edge's inner shadow with the union of the filed shadows that lie on its right-hand side. The
 * weighted shaded areas are summed and divided by the summed s values from GetInnerShadow. The us
 * and sd helpers are shared fields whose Building is set at the start of each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using ProceduralMass.Common;
using ProceduralMass.Optimization;
using ProceduralMass.Mass;
using ProceduralMass.Utility.Geometry;

namespace ProceduralMass.Variation.VariationItems
{
    public class CourtyardItem : VariationItem
    {
        /// <summary>
        /// Reused by both passes and both methods, and its LightDirection is overwritten for every
        /// direction, so it keeps only the last value set.
        /// </summary>
        private Shadow sd = new Shadow();
        private UnionShape us = new UnionShape();

        #region Properties
        /// <summary>
        /// in radians
        /// </summary>
        public float HeightAngle { get; set; }
        #endregion


        #region Methods
        /// <summary>
        /// Replaces Expressions and VariableIndices with exactly one entry each. The boundary list
        /// must hold an entry at index floor-1 for every floor count used by Building.Shapes.
        /// </summary>
        public void GenerateExpression()
        {
            // Keyed by edge direction; each entry pairs the endpoints of the casting edge with its
            // outer shadow polygon, so FindShadow can later filter by side.
            Dictionary<float, List<Tuple<Tuple<PointF, PointF>, PointF[]>>> shades = new Dictionary<float, List<Tuple<Tuple<PointF, PointF>, PointF[]>>>();

            us.Building = Building;
            List<Tuple<PointF[][], bool[]>> boundary = us.GetBoundaryUnion(false);

            QuadraticExpression exp = new QuadraticExpression(0);

            List<float> dirs = GetDirections(boundary);

            List<int> floors = GetFloors();

            // Lower bound of the current slab. With floor counts {3, 5} the slabs run from 0 to 3
            // and from 3 to 5, and each edge of level 5 is passed lastFloor 3.
            int lastFloor = 0;

            sd.Building = Building;

            foreach (float q in dirs)
            {
                float qq = (float)q;

                // Keys are distinct because GetDirections already merged near-equal angles, so Add
                // does not throw on a duplicate key.
                shades.Add(qq, new List<Tuple<Tuple<PointF, PointF>, PointF[]>>());
            }

            foreach (int floor in floors)
            {
                for (int j = 0; j < boundary[floor - 1].Item1.Length; j++)
                {
                    for (int i = 0; i < boundary[floor - 1].Item1[j].Length; i++)
                    {
                        PointF p1 = boundary[floor - 1].Item1[j][i];
                        // The modulo closes each loop by pairing the last vertex with the first.
                        PointF p2 = boundary[floor - 1].Item1[j][(i + 1) % boundary[floor - 1].Item1[j].Length];

                        foreach (float q in dirs)
                        {
                            float qq = (float)q;

                            // Light points at right angles to direction qq with a horizontal
                            // length of cot(HeightAngle) per unit of height. For HeightAngle = π/4
                            // and qq = 0, the vector is (0, 1, 1).
                            sd.LightDirection = new SlimDX.Vector3((float)(1 / Math.Tan(HeightAngle) * Math.Cos(qq + Math.PI / 2)), (float)(1 / Math.Tan(HeightAngle) * Math.Sin(qq + Math.PI / 2)), 1);
                            PointF[] shd = sd.GetOuterShadow(p1, p2, floor, lastFloor);

                            // A null shadow is left out, so a direction's list can end up shorter
                            // than the number of edges.
                            if (shd != null)
                                shades[qq].Add(new Tuple<Tuple<PointF, PointF>, PointF[]>(new Tuple<PointF, PointF>(p1, p2), shd));
                        }
                    }
                }

                lastFloor = floor;
            }


            // Reset so the second pass uses the same slab bounds as the shadow-casting pass.
            lastFloor = 0;

            float area = 0;

            foreach (int floor in floors)
            {
                // A fresh ShadowExpression is built per floor because its boundary differs from
                // floor to floor and has to be analysed before Area is called.
                ShadowExpression se = new ShadowExpression();
                se.Building = Building;
                se.Boundary = boundary[floor - 1];
                se.AnalyseBoundary();

                for (int j = 0; j < boundary[floor - 1].Item1.Length; j++)
                {
                    for (int i = 0; i < boundary[floor - 1].Item1[j].Length; i++)
                    {
                        PointF p1 = boundary[floor - 1].Item1[j][i];
                        PointF p2 = boundary[floor - 1].Item1[j][(i + 1) % boundary[floor - 1].Item1[j].Length];

                        // GetDirection returns one of the stored keys, so the dictionary lookup
                        // inside FindShadow finds its list.
                        PointF[][] shd = FindShadow(shades, p1, p2, GetDirection(p1, p2, dirs));

                        float s;
                        Shadow.InnerShadow isd = sd.GetInnerShadow(p1, p2, floor, lastFloor, HeightAngle, out s);

                        // The union of the candidate shadows is clipped to the edge's inner
                        // shadow, leaving just the shaded part of that region.
                        Tuple<PointF[][], bool[]> ss = BooleanShape.IntersectPolygon(isd.Boundary, BooleanShape.UnionPolygon(shd));

                        QuadraticExpression shade = se.Area(isd, ss);

                        exp = exp + shade * isd.Ratio;
                        area += s;
                    }
                }

                lastFloor = floor;
            }

            // Normalises the weighted shaded area by the summed s values.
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
        /// Near-equal directions are merged within Settings.NumericAngleThreshold, and the first
        /// angle seen is kept. Angles within the threshold above -π are snapped to π so both forms
        /// of the same direction merge, e.g. -π+0.0001 becomes π.
        /// </summary>
        private List<float> GetDirections(List<Tuple<PointF[][], bool[]>> boundary)
        {
            List<float> dirs = new List<float>();
            foreach (Tuple<PointF[][], bool[]> bd in boundary)
            {
                foreach (PointF[] qq in bd.Item1)
                {
                    for (int i = 0; i < qq.Length; i++)
                    {
                        float dir = new MassLine(qq[i], qq[(i + 1) % qq.Length]).Dir;

                        if (dir < -Math.PI + Settings.NumericAngleThreshold)
                            dir = (float)Math.PI;

                        bool cont = false;
                        foreach (float dd in dirs)
                        {
                            float d = (float)dd;

                            if (Math.Abs(d - dir) < Settings.NumericAngleThreshold)
                            {
                                cont = true;
                                break;
                            }
                        }

                        if (cont)
                            continue;

                        dirs.Add(dir);
                    }
                }
            }
            return dirs;
        }
        /// <summary>
        /// Picks the stored direction with the smallest plain absolute difference, with no
        /// wrap-around, after applying the same -π to π snap. With an empty list it returns the
        /// edge's own angle.
        /// </summary>
        private float GetDirection(PointF v1, PointF v2, List<float> dirs)
        {
            float dir = new MassLine(v1, v2).Dir;

            if (dir < -Math.PI + Settings.NumericAngleThreshold)
                dir = (float)Math.PI;

            float min = float.MaxValue;
            float ddd = dir;
            foreach (float q in dirs)
            {
                float qq = (float)q;

                float d = Math.Abs(qq - dir);
                if (d < min)
                {
                    min = d;
                    ddd = qq;
                }
            }

            return ddd;
        }
        /// <summary>
        /// Distinct floor counts, sorted ascending, so slabs are processed from the ground up.
        /// </summary>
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
        /// Keeps shadows whose casting edge has both endpoints on or to the right of v1→v2, judged
        /// by the sign of the cross product. With v1 (0,0) and v2 (1,0), the point (0,-1) gives 1
        /// and is kept, while (0,1) gives -1 and is skipped. The edge's own shadow gives 0 and is
        /// kept.
        /// </summary>
        private PointF[][] FindShadow(Dictionary<float, List<Tuple<Tuple<PointF, PointF>, PointF[]>>> shadows, PointF v1, PointF v2, float dir)
        {
            List<PointF[]> sss = new List<PointF[]>();
            List<Tuple<Tuple<PointF, PointF>, PointF[]>> ss = shadows[dir];

            foreach (Tuple<Tuple<PointF, PointF>, PointF[]> s in ss)
            {
                PointF p1 = s.Item1.Item1;
                PointF p2 = s.Item1.Item2;

                float x1 = p1.X - v1.X;
                float y1 = p1.Y - v1.Y;
                float x2 = v2.X - v1.X;
                float y2 = v2.Y - v1.Y;

                float test = x1 * y2 - x2 * y1;
                if (test < 0)
                    continue;


                x1 = p2.X - v1.X;
                y1 = p2.Y - v1.Y;
                x2 = v2.X - v1.X;
                y2 = v2.Y - v1.Y;

                test = x1 * y2 - x2 * y1;
                if (test < 0)
                    continue;

                sss.Add(s.Item2);
            }

            return sss.ToArray();
        }

        /// <summary>
        /// Without ForceRealValue this defers to the base class. Otherwise it repeats
        /// GenerateExpression step for step, using Area.CalArea in place of ShadowExpression, so a
        /// change to one calculation has to be matched in the other.
        /// </summary>
        public override List<float> CalCurrentValue()
        {
            float result = 0;

            if (!ForceRealValue)
                return base.CalCurrentValue();

            Dictionary<float, List<Tuple<Tuple<PointF, PointF>, PointF[]>>> shades = new Dictionary<float, List<Tuple<Tuple<PointF, PointF>, PointF[]>>>();

            us.Building = Building;
            List<Tuple<PointF[][], bool[]>> boundary = us.GetBoundaryUnion(false);

            List<float> dirs = GetDirections(boundary);

            List<int> floors = GetFloors();

            int lastFloor = 0;

            sd.Building = Building;

            foreach (float q in dirs)
            {
                float qq = (float)q;

                shades.Add(qq, new List<Tuple<Tuple<PointF, PointF>, PointF[]>>());
            }

            foreach (int floor in floors)
            {
                for (int j = 0; j < boundary[floor - 1].Item1.Length; j++)
                {
                    for (int i = 0; i < boundary[floor - 1].Item1[j].Length; i++)
                    {
                        PointF p1 = boundary[floor - 1].Item1[j][i];
                        PointF p2 = boundary[floor - 1].Item1[j][(i + 1) % boundary[floor - 1].Item1[j].Length];

                        foreach (float q in dirs)
                        {
                            float qq = (float)q;

                            sd.LightDirection = new SlimDX.Vector3((float)(1 / Math.Tan(HeightAngle) * Math.Cos(qq + Math.PI / 2)), (float)(1 / Math.Tan(HeightAngle) * Math.Sin(qq + Math.PI / 2)), 1);
                            PointF[] shd = sd.GetOuterShadow(p1, p2, floor, lastFloor);
                            if (shd != null)
                                shades[qq].Add(new Tuple<Tuple<PointF, PointF>, PointF[]>(new Tuple<PointF, PointF>(p1, p2), shd));
                        }
                    }
                }

                lastFloor = floor;
            }


            lastFloor = 0;

            float area = 0;

            foreach (int floor in floors)
            {
                for (int j = 0; j < boundary[floor - 1].Item1.Length; j++)
                {
                    for (int i = 0; i < boundary[floor - 1].Item1[j].Length; i++)
                    {
                        PointF p1 = boundary[floor - 1].Item1[j][i];
                        PointF p2 = boundary[floor - 1].Item1[j][(i + 1) % boundary[floor - 1].Item1[j].Length];

                        PointF[][] shd = FindShadow(shades, p1, p2, GetDirection(p1, p2, dirs));

                        float s;
                        Shadow.InnerShadow isd = sd.GetInnerShadow(p1, p2, floor, lastFloor, HeightAngle, out s);

                        Tuple<PointF[][], bool[]> ss = BooleanShape.IntersectPolygon(isd.Boundary, BooleanShape.UnionPolygon(shd));

                        // Numeric area of the shaded region, weighted by the same Ratio that the
                        // expression path uses.
                        float v = Area.CalArea(ss.Item1, ss.Item2);
                        result += v * isd.Ratio;
                        area += s;
                    }
                }

                lastFloor = floor;
            }

            // With a total of zero, float division yields NaN or infinity rather than throwing.
            result /= area;

            return new List<float>() { result };
        }
        #endregion
    }
}
