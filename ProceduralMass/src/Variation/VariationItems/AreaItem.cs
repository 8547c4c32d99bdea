/*
 * Measures how far a building's union area, as a share of the parcel, lies from a target ratio.
 * GenerateExpression sums a quadratic area expression per union boundary, divides the sum by
 * ParcelArea and stores it as the single entry in Expressions. CalCurrentValue either defers to
 * the base class or, when ForceRealValue is set, measures the real union polygons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using ProceduralMass.Optimization;
using ProceduralMass.Utility.Geometry;

namespace ProceduralMass.Variation.VariationItems
{
    public class AreaItem : VariationItem
    {
        UnionShape UnionShape = new UnionShape();
        BoundaryExpression BoundaryExpression = new BoundaryExpression();
        /// <summary>
        /// When set, only the first union boundary counts, both in the expression and in the real
        /// value.
        /// </summary>
        public bool BaseOnly;


        public float ParcelArea { get; set; }
        public float TargetRatio { get; set; }


        public void GenerateExpression()
        {

            UnionShape.Building = Building;
            var ushapes = UnionShape.GetBoundaryUnion(BaseOnly);

            BoundaryExpression.Building = Building;
            // Starts with no slots; each += merges the next boundary's area over the union of both
            // variable lists.
            QuadraticExpression total = new QuadraticExpression(0);
            for (int i = 0; i < (BaseOnly ? 1 : ushapes.Count); i++)
            {
                BoundaryExpression.Boundary = ushapes[i];
                BoundaryExpression.HasExternalShape = false;
                BoundaryExpression.AnalyseBoundary();
                QuadraticExpression qe = BoundaryExpression.Area();
                total += qe;
            }

            if (Expressions == null)
                Expressions = new List<QuadraticConstraint>();
            Expressions.Clear();
            if (VariableIndices == null)
                VariableIndices = new List<int[]>();
            VariableIndices.Clear();

            total /= ParcelArea;
            // Orients the stored expression to be non-negative at the current state, a one-sided
            // form of |ratio - target|. A current ratio of 0.6 against a target of 0.5 keeps ratio
            // - 0.5 = 0.1, while 0.4 flips to 0.5 - ratio = 0.1.
            if (CalCurrentValue(total.Expression, total.VariableIndices) > TargetRatio)
            {
                total.Expression.R -= TargetRatio;
            }
            else
            {
                total = -total;
                total.Expression.R += TargetRatio;
            }
            Expressions.Add(total.Expression);
            VariableIndices.Add(total.VariableIndices);

        }

        public override List<float> CalCurrentValue()
        {
            if (!ForceRealValue)
            {
                return base.CalCurrentValue();
            }

            UnionShape.Building = Building;
            List<Tuple<PointF[][], bool[]>> ushapes;
            ushapes = UnionShape.GetBoundaryUnion(BaseOnly);

            float totalArea = 0;
            for (int i = 0; i < (BaseOnly ? 1 : ushapes.Count); i++)
            {
                totalArea += Area.CalArea(ushapes[i].Item1, ushapes[i].Item2);
            }
            // The absolute gap between the actual area share and the target; for example, an area
            // of 400 on a 1000 parcel against a target of 0.5 gives 0.1.
            return new List<float>() { Math.Abs(totalArea / ParcelArea - TargetRatio) };
        }

    }
}
