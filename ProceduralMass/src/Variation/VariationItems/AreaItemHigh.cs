/*
 * Measures how far a building's coverage misses two targets: the union area of boundary entry 0,
 * and of entry TowerStartFloor, each divided by ParcelArea. It reports the mean of the two
 * absolute gaps. GenerateExpression builds that mean as one quadratic constraint over the
 * optimizer's variables, while CalCurrentValue measures it from actual geometry when
 * ForceRealValue is set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using ProceduralMass.Optimization;

namespace ProceduralMass.Variation.VariationItems
{
    public class AreaItemHigh: VariationItem
    {
        private UnionShape UnionShape = new UnionShape();
        private BoundaryExpression BoundaryExpression = new BoundaryExpression();


        public float ParcelArea { get; set; }

        public float TargetBaseRatio { get; set; }
        public float TargetTowerRatio { get; set; }

        public int TowerStartFloor { get; set; }

        /// <summary>
        /// TowerStartFloor must be a valid index into the union list. AnalyseBoundary is rerun
        /// after each Boundary change so that Area reflects the new outline.
        /// </summary>
        public void GenerateExpression()
        {
            UnionShape.Building = Building;
            List<Tuple<PointF[][], bool[]>> baseShapes = this.UnionShape.GetBoundaryUnion(false);
            BoundaryExpression.Building = Building;
            BoundaryExpression.Boundary = baseShapes[0];
            BoundaryExpression.HasExternalShape = false;

            BoundaryExpression.AnalyseBoundary();
            QuadraticExpression baseExpression = this.BoundaryExpression.Area();

            BoundaryExpression.Boundary = baseShapes[TowerStartFloor];
            BoundaryExpression.HasExternalShape = false;
            BoundaryExpression.AnalyseBoundary();
            QuadraticExpression towerExpression = this.BoundaryExpression.Area();

            // The lists are reused and cleared, so after each call they hold exactly one
            // constraint and its variable indices.
            if (Expressions == null)
            {
                Expressions = new List<QuadraticConstraint>();
            }
            Expressions.Clear();
            if (this.VariableIndices == null)
            {
                VariableIndices = new List<int[]>();
            }
            VariableIndices.Clear();

            baseExpression /= this.ParcelArea;
            // The absolute gap gets its sign from the current state: a ratio of 0.5 against a
            // target of 0.4 keeps ratio - 0.4, while 0.3 flips to 0.4 - ratio, and both give 0.1
            // now.
            if (CalCurrentValue(baseExpression.Expression, baseExpression.VariableIndices) > TargetBaseRatio)
            {
                baseExpression.Expression.R -= TargetBaseRatio;
            }
            else
            {
                baseExpression = - baseExpression;
                baseExpression.Expression.R += TargetBaseRatio;
            }

            towerExpression /= this.ParcelArea;
            if (CalCurrentValue(towerExpression.Expression, towerExpression.VariableIndices) > TargetTowerRatio)
            {
                towerExpression.Expression.R -= TargetTowerRatio;
            }
            else
            {
                towerExpression = -towerExpression;
                towerExpression.Expression.R += TargetTowerRatio;
            }

            // Halving the sum turns the two gaps into their mean, which is stored as the single
            // constraint.
            QuadraticExpression qe = (baseExpression + towerExpression) / 2;
            Expressions.Add(qe.Expression);
            VariableIndices.Add(qe.VariableIndices);
        }

        public override List<float> CalCurrentValue()
        {
            if (!ForceRealValue) { return base.CalCurrentValue(); }

            UnionShape.Building = Building;
            List<Tuple<PointF[][], bool[]>> baseShapes = this.UnionShape.GetBoundaryUnion(false);
            // The same gaps are measured from real polygon areas instead of the quadratic
            // estimate.
            float baseArea = ProceduralMass.Utility.Geometry.Area.CalArea(baseShapes[0].Item1, baseShapes[0].Item2);
            float basedif = Math.Abs(baseArea / ParcelArea - TargetBaseRatio);

            float towerArea = ProceduralMass.Utility.Geometry.Area.CalArea(baseShapes[TowerStartFloor].Item1, baseShapes[TowerStartFloor].Item2);
            float towerdif = Math.Abs(towerArea / ParcelArea - TargetTowerRatio);

            // A base ratio of 0.5 against 0.4 and a tower ratio of 0.2 against 0.25 give (0.1 +
            // 0.05) / 2 = 0.075.
            return new List<float> { (basedif + towerdif)/2 };
        }
    }
}
