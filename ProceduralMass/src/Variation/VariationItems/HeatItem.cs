/*
 * Computes the value -(A * h) / (A0 + P * h), with A the total area of all union boundaries, A0
 * the area of the first boundary, P their total perimeter and h the floor height of the first
 * shape, together with its gradient and Hessian. PrepareExpression must run before any CalCurrent
 * method: it builds A, A0 and P as quadratic expressions over the shape variables and derives
 * their gradients and Hessians once. The CalCurrent methods then evaluate these at the current
 * values and combine them by the quotient rule.
 */
using System;
using System.Collections.Generic;
using ProceduralMass.Mass;
using ProceduralMass.Utility.Geometry;
using ProceduralMass.Optimization;
using ProceduralMass.Common;

namespace ProceduralMass.Variation.VariationItems {
	public class HeatItem : VariationItem {
		#region attribute
		private QuadraticExpression qea0 = null;
		private QuadraticExpression qea = null;
		private QuadraticExpression qep = null;
		private LinearConstraint[] lca0 = null;
		private LinearConstraint[] lca = null;
		private LinearConstraint[] lcp = null;
		
		private PSymmMatrix psma0 = null;
		private PSymmMatrix psma = null;
		private PSymmMatrix psmp = null;

		private UnionShape UnionShape = new UnionShape();
		private BoundaryExpression BoundaryExpression = new BoundaryExpression();
		private float h;
		#endregion
		public override bool HasExpression { get { return false; } }

		public HeatItem() : base() {
		}

		public void PrepareExpression() {
			UnionShape.Building = Building;

			List<Tuple<System.Drawing.PointF[][], bool[]>> allBoundary = UnionShape.GetBoundaryUnion(false);
			
			BoundaryExpression.Building = Building;
			// Floor height comes from the first shape alone, so the building needs at least one
			// shape here.
			h = Building.Shapes[0].Height / Building.Shapes[0].Floors;

			qea = new QuadraticExpression(0);
			qep = new QuadraticExpression(0);
			for (int i = 0; i < allBoundary.Count; i++) {
				BoundaryExpression.Boundary = allBoundary[i];
				BoundaryExpression.HasExternalShape = false;
				BoundaryExpression.AnalyseBoundary();

				QuadraticExpression A = BoundaryExpression.Area();
				QuadraticExpression D = BoundaryExpression.Perimeter(false, true);

				qea += A;
				qep += D;
				
				if (i == 0) {
					qea0 = A;
				}
			}

			lca0 = GenerateGradient(qea0.Expression);
			lca = GenerateGradient(qea.Expression);
			lcp = GenerateGradient(qep.Expression);

			psma0 = GenerateHessian(lca0);
			psma = GenerateHessian(lca);
			psmp = GenerateHessian(lcp);
		}

		public override List<PSymmMatrix> CalCurrentHessian() {
			// Four variables per shape, so three shapes give a 12 by 12 matrix.
			PSymmMatrix PSM = new PSymmMatrix(ShapeCount << 2);

			PSymmMatrix psma0 = CalCurrentHessian(this.psma0, qea0.VariableIndices);

			float[] cga0 = CalCurrentGradient(lca0, qea0.VariableIndices);
			float ba0 = CalCurrentValue(qea0.Expression, qea0.VariableIndices);

			PSymmMatrix psma = CalCurrentHessian(this.psma, qea.VariableIndices);

			float[] cga = CalCurrentGradient(lca, qea.VariableIndices);
			float ba = CalCurrentValue(qea.Expression, qea.VariableIndices);

			PSymmMatrix psmp = CalCurrentHessian(this.psmp, qep.VariableIndices);

			float[] cgp = CalCurrentGradient(lcp, qep.VariableIndices);
			float bp = CalCurrentValue(qep.Expression, qep.VariableIndices);

			// cga0_pl and ba0_pl are the gradient and value of the denominator D = A0 + P * h.
			float[] cga0_pl = new float[PSM.N];
			for (int i = 0; i < PSM.N; i++) {
				cga0_pl[i] = cga0[i] + cgp[i] * h;
			}
			float ba0_pl = ba0 + bp * h;

			for (int i = 0; i < PSM.N; i++) {
				for (int j = i; j < PSM.N; j++) {
					// Second derivative of -h * A / D by the quotient rule: -h * ((A'' * D - A *
					// D'') * D - (A'_i * D'_j + A'_j * D'_i) * D + 2 * A * D'_i * D'_j) / D cubed.
					// Only j >= i is filled, the matrix being symmetric.
					PSM[i, j] = -((psma[i, j] * ba0_pl - ba * (psma0[i, j] + psmp[i, j] * h)) * ba0_pl - (cga[i] * cga0_pl[j] + cga[j] * cga0_pl[i]) * ba0_pl + 2 * ba * cga0_pl[i] * cga0_pl[j]) / (ba0_pl * ba0_pl * ba0_pl) * h;
				}
			}

			return new List<PSymmMatrix>() { PSM };
		}

		public override List<float[]> CalCurrentGradient() {
			float[] cg = new float[ShapeCount << 2];

			float[] cga0 = CalCurrentGradient(lca0, qea0.VariableIndices);
			float ba0 = CalCurrentValue(qea0.Expression, qea0.VariableIndices);

			float[] cga = CalCurrentGradient(lca, qea.VariableIndices);
			float ba = CalCurrentValue(qea.Expression, qea.VariableIndices);

			float[] cgp = CalCurrentGradient(lcp, qep.VariableIndices);
			float bp = CalCurrentValue(qep.Expression, qep.VariableIndices);

			for (int k = 0; k < cg.Length; k++) {
				// First derivative by the quotient rule: -h * (A' * D - D' * A) / D squared, with
				// D = A0 + P * h.
				cg[k] = -(cga[k] * (ba0 + bp * h) - (cga0[k] + cgp[k] * h) * ba) / ((ba0 + bp * h) * (ba0 + bp * h)) * h;
			}

			return new List<float[]>() { cg };
		}

		public override List<float> CalCurrentValue() {
			float value = 0.0f;

			float ba0 = 0.0f;
			float ba = 0.0f;
			float bp = 0.0f;
			// With ForceRealValue the value is measured from the actual union polygons rather than
			// from the prepared expressions.
			if (!ForceRealValue) {
				ba0 = CalCurrentValue(qea0.Expression, qea0.VariableIndices);
				ba = CalCurrentValue(qea.Expression, qea.VariableIndices);
				bp = CalCurrentValue(qep.Expression, qep.VariableIndices);
			}
			else {
				UnionShape.Building = Building;
				List<Tuple<System.Drawing.PointF[][], bool[]>> allBoundary = UnionShape.GetBoundaryUnion(false);
				for (int j = 0; j < allBoundary.Count; j++) {
					float area = Area.CalArea(allBoundary[j].Item1, allBoundary[j].Item2);
					bp += Perimeter.CalPerimeter(allBoundary[j].Item1, allBoundary[j].Item2);
				
					ba += area;
					if (j == 0) {
						ba0 = area;
					}
				}
			}
			
			// E.g. A 200, A0 150, P 60 and h 3 give -600 / 330, about -1.82.
			value = -(ba * h) / (ba0 + bp * h);

			return new List<float>() { value };
		}

	}
}
