/*
 * Scores how much of each building's inner area lies in shadow. Each inner shadow region is
 * clipped to the building's shadow polygon, weighted by its ratio, divided by that building's
 * TotalArea, and then averaged over the N buildings. GenerateExpression builds this score as one
 * quadratic expression in Expressions and VariableIndices, while CalCurrentValue evaluates the
 * same quantity from polygon areas. Both regroup the clipped shadows into ShadowActual by ratio.
 * Only GenerateExpression creates the per-building dictionaries, so it has to run before
 * CalCurrentValue.
 */
using System;
using System.Collections.Generic;
using ProceduralMass.Optimization;
using Grobal = ProceduralMass.Common.Settings;
using ProceduralMass.Utility;
using ProceduralMass.Mass;
using System.Drawing;
using ProceduralMass.Common;

namespace ProceduralMass.Variation.VariationItems
{
    public class ShadowItem : VariationItem
    {
        /// <summary>
        /// Number of buildings; array lengths are fixed from it when an instance is constructed,
        /// while the loops read it again on each call.
        /// </summary>
        public static int N = 1;

        /// <summary>
        /// One entry per building: polygon rings paired with a flag array, the form BooleanShape
        /// and Area.CalArea take.
        /// </summary>
        public Tuple<PointF[][], bool[]>[] Shadow { get; set; }

        public List<Shadow.InnerShadow>[] InnerShadows { get; set; }

        public Dictionary<float, Tuple<PointF[][], bool[]>>[] ShadowActual { get; protected set; }

        public float[] TotalArea { get; set; }

        private UnionShape UnionShape = new UnionShape();

        /// <summary>
        /// ShadowActual entries stay null here until GenerateExpression fills them.
        /// </summary>
        public ShadowItem() 
        {
            Shadow = new Tuple<PointF[][], bool[]>[N];
            InnerShadows = new List<Shadow.InnerShadow>[N];
            ShadowActual = new Dictionary<float, Tuple<PointF[][], bool[]>>[N];
            TotalArea = new float[N];
        }

        public void GenerateExpression()
        {
            ShadowActual = new Dictionary<float, Tuple<PointF[][], bool[]>>[N];

            QuadraticExpression eng = new QuadraticExpression(0);
            // for each building
            for (int i = 0; i < N; i++)
            {
                ShadowActual[i] = new Dictionary<float, Tuple<PointF[][], bool[]>>();
                QuadraticExpression engB = new QuadraticExpression(0);

                // accumulate inner shadow
                Dictionary<int, ShadowExpression> ses = new Dictionary<int, ShadowExpression>();
                {
                    // Boundaries come from the whole Building for every index i; boundaries[Floor
                    // - 1] below maps floor 1 to boundary 0.
                    UnionShape.Building = Building;
                    var boundaries = UnionShape.GetBoundaryUnion(false);
                    foreach (var innerShadow in InnerShadows[i])
                    {
                        // generate shadow expression per boundary
                        if (!ses.ContainsKey(innerShadow.Floor))
                        {
                            ses.Add(innerShadow.Floor, new ShadowExpression());
                            ses[innerShadow.Floor].Building = Building;
                            ses[innerShadow.Floor].Boundary = boundaries[innerShadow.Floor - 1];
                            ses[innerShadow.Floor].AnalyseBoundary();
                        }

                        var actualShadow = ProceduralMass.Utility.Geometry.BooleanShape.IntersectPolygon(innerShadow.Boundary, Shadow[i]);
                        // -1 means no stored ratio key lies within NumericAngleThreshold of this
                        // shadow's ratio; otherwise the stored key is reused, so near-equal float
                        // ratios share one entry.
                        float ratio = -1;
                        foreach (var ratio0 in ShadowActual[i].Keys)
                        {
                            var r = (float)ratio0;
                            if (Math.Abs(r - innerShadow.Ratio) < Grobal.NumericAngleThreshold)
                            {
                                ratio = r;
                                break;
                            }
                        }
                        if (ratio < 0)
                        {
                            ratio = innerShadow.Ratio;
                            ShadowActual[i].Add(ratio, actualShadow);
                        }
                        else
                        {
                            // On a matching ratio, the clipped shadow is unioned with the polygons
                            // already stored under that key.
                            ShadowActual[i][ratio] = ProceduralMass.Utility.Geometry.BooleanShape.UnionPolygon(ShadowActual[i][ratio], actualShadow);
                        }

                        // Area expression of the clipped shadow on its floor, weighted by the
                        // shadow's ratio.
                        var ne = ses[innerShadow.Floor].Area(innerShadow, actualShadow);
                        engB = engB + ne * (double)innerShadow.Ratio;
                    }
                    // Each building's sum is divided by its own TotalArea before the average over
                    // N.
                    eng = eng + engB / (double)TotalArea[i];
                }
            }
            eng /= (double)N;

            // construct expressions
            if (Expressions == null)
                Expressions = new List<QuadraticConstraint>();
            // Cleared so that only the single combined expression remains, with its variable
            // indices at the same position.
            Expressions.Clear();

            if (VariableIndices == null)
                VariableIndices = new List<int[]>();
            VariableIndices.Clear();

            Expressions.Add(eng.Expression);
            VariableIndices.Add(eng.VariableIndices);
        }

        public override List<float> CalCurrentValue()
        {
            float area = 0;
            // for each building
            for (int i = 0; i < N; i++)
            {
                float areaB = 0;
                // Rebuilt on each call so it matches the current Shadow polygons; this throws if
                // GenerateExpression has not created the dictionary.
                ShadowActual[i].Clear();
                foreach (var innerShadow in InnerShadows[i])
                {
                    var actualShadow = ProceduralMass.Utility.Geometry.BooleanShape.IntersectPolygon(innerShadow.Boundary, Shadow[i]);
                    float ratio = -1;
                    foreach (var ratio0 in ShadowActual[i].Keys)
                    {
                        var r = (float)ratio0;
                        if (Math.Abs(r - innerShadow.Ratio) < Grobal.NumericAngleThreshold)
                        {
                            ratio = r;
                            break;
                        }
                    }
                    if (ratio < 0)
                    {
                        ratio = innerShadow.Ratio;
                        ShadowActual[i].Add(ratio, actualShadow);
                    }
                    else
                    {
                        ShadowActual[i][ratio] = ProceduralMass.Utility.Geometry.BooleanShape.UnionPolygon(ShadowActual[i][ratio], actualShadow);
                    }

                    // Same weighting as the expression in GenerateExpression, but evaluated on
                    // actual polygon areas.
                    areaB += ProceduralMass.Utility.Geometry.Area.CalArea(actualShadow.Item1, actualShadow.Item2) * innerShadow.Ratio;
                }
                area += areaB / TotalArea[i];
            }
            // One-element list holding the average over N buildings.
            return new List<float>() { area / N };
        }
    }
}
