/*
 * Measures how much of a building's facades lie in shadow cast by its rectangular masses: the sum,
 * over facade strips, of strip width times the square of the deepest shadow depth Y, divided by
 * the sum of facade width times squared facade height. GenerateExpression turns this geometry into
 * one quadratic expression over the rectangles' variables and stores it as the item's single
 * constraint. CalCurrentValue repeats the same geometry with plain numbers when ForceRealValue is
 * set. Both re-segment the shared FacadeSegment from Building on each call. Both use the same
 * helpers, which build, clip and measure shadow quads in a frame aligned with each facade.
 */
using ProceduralMass.Common;
using ProceduralMass.Mass;
using ProceduralMass.Mass.Shape;
using ProceduralMass.Optimization;
using ProceduralMass.Utility.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace ProceduralMass.Variation.VariationItems
{
	public class CourtyardNewItem : VariationItem
	{
		/// <summary>
		/// Re-segmented from Building at the start of both GenerateExpression and CalCurrentValue,
		/// so its Boundarys and Facades match the building at that call.
		/// </summary>
		FacadeSegment FacadeSegment = new FacadeSegment();

		/// <summary>
		/// One entry per floor of FacadeSegment.Boundarys, indexed by the Floor of a facade point's
		/// info; filled only by GenerateExpression.
		/// </summary>
		private BoundaryExpression[] BoundaryExpressions;

		/// <summary>
		/// Angle in radians used as the shadow slope: a mass of height H casts a shadow H /
		/// tan(HeightAngle) long, so at π/4 a mass 20 high casts one about 20 long.
		/// </summary>
		public float HeightAngle { get; set; }

		/// <summary>
		/// Builds boundary expressions first, because each facade end point's coordinate
		/// expressions come from them. Then, for each facade, it collects clipped shadows from
		/// every rectangle in front of it and adds their strip-wise union to the running
		/// expression.
		/// </summary>
		public void GenerateExpression()
		{
			FacadeSegment.Building = Building;
			FacadeSegment.Segment();

			var boundarys = FacadeSegment.Boundarys;

			BoundaryExpressions = new BoundaryExpression[boundarys.Count];
			for (int i = 0; i < boundarys.Count; i++)
			{
				BoundaryExpressions[i] = new BoundaryExpression();
				BoundaryExpressions[i].Building = Building;
				BoundaryExpressions[i].Boundary = boundarys[i];
				BoundaryExpressions[i].HasExternalShape = false;
				BoundaryExpressions[i].AnalyseBoundary();
			}

			// Floor height is taken from the first shape. For example, Height 30 over 10 floors
			// gives 3, so a facade on floors 2 to 4 spans heights 6 to 15.
			var shapeHeight = Building.Shapes[0].Height / Building.Shapes[0].Floors;
			var expr = new QuadraticExpression(0);
			float totalArea = 0;

			foreach (var facade in FacadeSegment.Facades)
			{
				var pt1 = facade.Point1;
				var pt2 = facade.Point2;
				var pt1Info = facade.PointInfo1;
				var pt2Info = facade.PointInfo2;

				// Quadrant of the facade direction, 0 to 3. Going +X gives 0 and +Y gives 1. Going
				// −Y gives atan2 ≈ −π/2, floor ≈ −1, and +4 makes it 3. The threshold keeps an
				// angle a hair below a multiple of π/2 in that quadrant.
				int dir = (int)Math.Floor((Math.Atan2(pt2.Y - pt1.Y, pt2.X - pt1.X) + Settings.NumericAngleThreshold
					) / (Math.PI * 0.5));
				if (dir < 0)
				{
					dir += 4;
				}

				// Vertex receives the end point together with its previous ring vertex (index
				// wrapped by the ring length) and pt2. For pt2, the vertex info is read at Vertex
				// + 1 and its next neighbour at Vertex + 2.
				var pt1qe = BoundaryExpressions[pt1Info.Floor].Vertex(BoundaryExpressions[pt1Info.Floor].Infos[pt1Info.Boundary].VertexInfos[pt1Info.Vertex],
					pt1, boundarys[pt1Info.Floor].Item1[pt1Info.Boundary][(pt1Info.Vertex + boundarys[pt1Info.Floor].Item1[pt1Info.Boundary].Length - 1) % boundarys[pt1Info.Floor].Item1[pt1Info.Boundary].Length], pt2);
				var pt2qe = BoundaryExpressions[pt2Info.Floor].Vertex(BoundaryExpressions[pt2Info.Floor].Infos[pt2Info.Boundary].VertexInfos[(pt2Info.Vertex + 1) % boundarys[pt2Info.Floor].Item1[pt2Info.Boundary].Length],
					pt2, pt1, boundarys[pt2Info.Floor].Item1[pt2Info.Boundary][(pt2Info.Vertex + 2) % boundarys[pt2Info.Floor].Item1[pt2Info.Boundary].Length]);

				// When either end point yields no expression, the facade adds neither shadow nor
				// area to the expression.
				if (pt1qe != null && pt2qe != null)
				{
					var shadows = new List<InnerShadow>();
					foreach (var shape in Building.Shapes)
					{
						var rect = shape as MassRectangle;
						// Only rectangles lying wholly on the shadow side of the facade line
						// count. Their shadow quad is clipped to the plan band that matches this
						// facade's floor range.
						if (rect != null && InFrontOf(rect, dir, pt1, pt2))
						{
							var rectShadow = GenerateShadow(rect, dir, pt1, pt2);
							var facadeShadow = GenerateShadow(pt1, pt2, dir, shapeHeight * facade.StartFloor, shapeHeight * (facade.EndFloor + 1));
							var intersectShadow = Intersect(rectShadow, facadeShadow, dir, pt1, pt2);
							if (intersectShadow != null)
							{
								// The index is the rectangle's position among all shapes, so its
								// variables sit at 4 × index onward.
								var shadow = CalculateShadow(intersectShadow, rect, Building.Shapes.IndexOf(rect),
									pt1, pt2, pt1qe, pt2qe, dir, shapeHeight * facade.StartFloor, shapeHeight * (facade.EndFloor + 1));
								shadows.Add(shadow);
							}
						}
					}

					// Distinct shadow start and end positions along the facade, merged within
					// NumericThreshold. The expression kept for a merged position is the first one
					// met.
					var tmpX12 = new List<Tuple<QuadraticExpression, float>>();

					foreach (var innerShadow in shadows)
					{
						if (!tmpX12.Any(x => Math.Abs(x.Item2 - innerShadow.X1) < Settings.NumericThreshold))
						{
							tmpX12.Add(new Tuple<QuadraticExpression, float>(innerShadow.X1Expression, innerShadow.X1));
						}

						if (!tmpX12.Any(x => Math.Abs(x.Item2 - innerShadow.X2) < Settings.NumericThreshold))
						{
							tmpX12.Add(new Tuple<QuadraticExpression, float>(innerShadow.X2Expression, innerShadow.X2));
						}
					}

					tmpX12 = tmpX12.OrderBy(x => x.Item2).ToList();

					// Sweeps each gap between adjacent breakpoints and keeps the deepest shadow
					// covering it, so overlapping shadows are counted once. Gaps with no covering
					// shadow keep maxY 0 and add nothing.
					for (var i = 0; i < tmpX12.Count - 1; i++)
					{
						float maxY = 0;
						QuadraticExpression maxYExpression = null;
						foreach (var shadow in shadows)
						{
							if (Include(tmpX12[i], tmpX12[i + 1], shadow) && shadow.Y > maxY)
							{
								maxY = shadow.Y;
								maxYExpression = shadow.YExpression;
							}
						}

						if (maxY > 0)
						{
							// The squared depth is linearised: the width expression times the Y
							// expression is scaled by the current numeric Y instead of squaring
							// the Y expression.
							expr += (tmpX12[i + 1].Item1 - tmpX12[i].Item1) * maxYExpression * maxY;
						}
					}

					var length = (facade.EndFloor + 1 - facade.StartFloor) * shapeHeight;
					// Facade width times squared facade height. A 10 wide facade spanning 9 in
					// height adds 810.
					totalArea += new MassLine(pt1, pt2).Length * length * length;
				}
			}

			// Normalises by total facade area so the result is a ratio, matching CalCurrentValue's
			// value.
			expr /= (double)totalArea;

			if (Expressions == null)
			{
				Expressions = new List<QuadraticConstraint>();
			}
			// Lists are reused across calls and end with exactly one expression and its variable
			// indices.
			Expressions.Clear();

			if (VariableIndices == null)
			{
				VariableIndices = new List<int[]>();
			}
			VariableIndices.Clear();
			Expressions.Add(expr.Expression);
			VariableIndices.Add(expr.VariableIndices);
		}

		/// <summary>
		/// Signed distance of the rectangle centre from the facade line on the side opposite the
		/// normal (−sin, cos). It must exceed half the rectangle's perpendicular size: Size2 for
		/// dir 0/2, Size1 for dir 1/3. For facade (0,0)→(10,0), a centre at Y −10 with Size2 4
		/// gives 10 &gt; 2, so it counts.
		/// </summary>
		private bool InFrontOf(MassRectangle mr, int dir, PointF pt1, PointF pt2)
		{
			var angle = Math.Atan2(pt2.Y - pt1.Y, pt2.X - pt1.X);
			var dist = (mr.X - pt1.X) * Angle.Round(Math.Sin(angle)) - (mr.Y - pt1.Y) * Angle.Round(Math.Cos(angle));
			switch (dir)
			{
				case 0:
				case 2:
					return dist > mr.Size2 * 0.5f;
				case 1:
				case 3:
					return dist > mr.Size1 * 0.5f;
			}

			return false;
		}

		/// <summary>
		/// Corners 0 and 1 are the rectangle edge facing the facade, ordered along the facade
		/// direction. Corners 2 and 3 push that edge along (−sin, cos) by the shadow length. In the
		/// facade's frame, corner 0 has the smallest x and y and corner 3 the largest y.
		/// </summary>
		private PointF[] GenerateShadow(MassRectangle mr, int dir, PointF pt1, PointF pt2)
		{
			var shadow = new PointF[4];

			var angle = Math.Atan2(pt2.Y - pt1.Y, pt2.X - pt1.X);
			var s = Angle.Round(Math.Sin(angle));
			var c = Angle.Round(Math.Cos(angle));

			switch (dir)
			{
				case 0:
				case 2:
					// Size1 runs along the facade for dir 0/2. The 1/3 case swaps the sizes.
					shadow[0] = new PointF((float)(mr.X - c * mr.Size1 * 0.5 - s * mr.Size2 * 0.5),
						(float)(mr.Y - s * mr.Size1 * 0.5 + c * mr.Size2 * 0.5));
					shadow[1] = new PointF((float)(mr.X + c * mr.Size1 * 0.5 - s * mr.Size2 * 0.5),
						(float)(mr.Y + s * mr.Size1 * 0.5 + c * mr.Size2 * 0.5));
					break;
				case 1:
				case 3:
					shadow[0] = new PointF((float)(mr.X - c * mr.Size2 * 0.5 - s * mr.Size1 * 0.5),
						(float)(mr.Y - s * mr.Size2 * 0.5 + c * mr.Size1 * 0.5));
					shadow[1] = new PointF((float)(mr.X + c * mr.Size2 * 0.5 - s * mr.Size1 * 0.5),
						(float)(mr.Y + s * mr.Size2 * 0.5 + c * mr.Size1 * 0.5));
					break;
			}

			var offsetLength = (float)(1 / Math.Tan(HeightAngle)) * mr.Height;
			var offset = new PointF((float)(-s * offsetLength), (float)(c * offsetLength));

			shadow[2] = new PointF(shadow[1].X + offset.X, shadow[1].Y + offset.Y);
			shadow[3] = new PointF(shadow[0].X + offset.X, shadow[0].Y + offset.Y);

			return shadow;
		}

		/// <summary>
		/// Plan band whose near and far edges are the facade offset by the shadow lengths of
		/// startHeight and endHeight. The corner order matches the rectangle shadow, so Intersect
		/// can compare the quads corner by corner.
		/// </summary>
		private PointF[] GenerateShadow(PointF pt1, PointF pt2, int dir, float startHeight, float endHeight)
		{
			var shadow = new PointF[4];

			shadow[0] = pt1;
			shadow[1] = pt2;

			var offsetLength1 = (float)(1 / Math.Tan(HeightAngle)) * startHeight;
			var offsetLength2 = (float)(1 / Math.Tan(HeightAngle)) * endHeight;

			var angle = Math.Atan2(pt2.Y - pt1.Y, pt2.X - pt1.X);
			var s = Angle.Round(Math.Sin(angle));
			var c = Angle.Round(Math.Cos(angle));

			var offset1 = new PointF((float)(-s * offsetLength1), (float)(c * offsetLength1));
			var offset2 = new PointF((float)(-s * offsetLength2), (float)(c * offsetLength2));

			shadow[0] = new PointF(pt1.X + offset1.X, pt1.Y + offset1.Y);
			shadow[1] = new PointF(pt2.X + offset1.X, pt2.Y + offset1.Y);
			shadow[2] = new PointF(pt2.X + offset2.X, pt2.Y + offset2.Y);
			shadow[3] = new PointF(pt1.X + offset2.X, pt1.Y + offset2.Y);

			return shadow;
		}

		/// <summary>
		/// Projects both quads into the facade frame (x along the facade, y along its normal) and
		/// intersects them as axis-aligned boxes. For example, x [3,7]×y [−8,12] against
		/// [0,10]×[0,9] gives [3,7]×[0,9]. An empty overlap returns null. The corners are mapped
		/// back to plan coordinates in the input order.
		/// </summary>
		private PointF[] Intersect(PointF[] rectShadow, PointF[] facadeShadow, int dir, PointF pt1, PointF pt2)
		{
			var angle = Math.Atan2(pt2.Y - pt1.Y, pt2.X - pt1.X);
			var s = Angle.Round(Math.Sin(angle));
			var c = Angle.Round(Math.Cos(angle));

			var x1 = Math.Max(rectShadow[0].X * c + rectShadow[0].Y * s, facadeShadow[0].X * c + facadeShadow[0].Y * s);
			var x2 = Math.Min(rectShadow[1].X * c + rectShadow[1].Y * s, facadeShadow[1].X * c + facadeShadow[1].Y * s);
			var y1 = Math.Max(-rectShadow[0].X * s + rectShadow[0].Y * c, -facadeShadow[0].X * s + facadeShadow[0].Y * c);
			var y2 = Math.Min(-rectShadow[3].X * s + rectShadow[3].Y * c, -facadeShadow[3].X * s + facadeShadow[3].Y * c);

			if (x1 >= x2 || y1 >= y2)
			{
				return null;
			}

			return new PointF[] { new PointF((float)(x1 * c - y1 * s), (float)(x1 * s + y1 * c)),
				new PointF((float)(x2 * c - y1 * s), (float)(x2 * s + y1 * c)),
				new PointF((float)(x2 * c - y2 * s), (float)(x2 * s + y2 * c)),
				new PointF((float)(x1 * c - y2 * s), (float)(x1 * s + y2 * c))};
		}

		/// <summary>
		/// Measures the clipped shadow numerically, as X1 and X2 along the facade and depth Y past
		/// the facade line less startHeight. It also builds matching expressions. With the example
		/// above and startHeight 0, this gives X1 3, X2 7 and Y 9.
		/// </summary>
		private InnerShadow CalculateShadow(PointF[] intersectShadow, MassRectangle mr, int mrIdx, PointF pt1, PointF pt2,
			Tuple<QuadraticExpression, QuadraticExpression> ptQE1, Tuple<QuadraticExpression, QuadraticExpression> ptQE2,
			int dir, float startHeight, float endHeight)
		{
			var shadow = new InnerShadow();
			var angle = Math.Atan2(pt2.Y - pt1.Y, pt2.X - pt1.X);
			var s = Angle.Round(Math.Sin(angle));
			var c = Angle.Round(Math.Cos(angle));

			var offsetLength = (float)(1 / Math.Tan(HeightAngle)) * mr.Height;

			shadow.X1 = (float)(intersectShadow[3].X * c + intersectShadow[3].Y * s);
			shadow.X2 = (float)(intersectShadow[2].X * c + intersectShadow[2].Y * s);
			shadow.Y = (float)(-(intersectShadow[3].X - pt1.X) * s + (intersectShadow[3].Y - pt1.Y) * c) - startHeight;
			// A shadow edge at the facade's own end follows that vertex's expressions. Otherwise
			// it follows the rectangle's variables, in the same form as the numeric edge: centre
			// projection minus half the along-facade size.
			if (Math.Abs(shadow.X1 - (pt1.X * c + pt1.Y * s)) <= Settings.NumericThreshold)
			{
				shadow.X1Expression = (ptQE1.Item1 * c + ptQE1.Item2 * s);
			}
			else
			{
				shadow.X1Expression = new QuadraticExpression(4);
				SetIdx(mrIdx, shadow.X1Expression);
				shadow.X1Expression.Expression.Q[0] = c;
				shadow.X1Expression.Expression.Q[1] = s;
				// dir & 1 picks the third variable for dir 0/2 and the fourth for dir 1/3,
				// matching the size choice in the rectangle shadow.
				shadow.X1Expression.Expression.Q[2 + (dir & 1)] = -0.5;
			}
			if (Math.Abs(shadow.X2 - (pt2.X * c + pt2.Y * s)) <= Settings.NumericThreshold)
			{
				shadow.X2Expression = (ptQE2.Item1 * c + ptQE2.Item2 * s);
			}
			else
			{
				shadow.X2Expression = new QuadraticExpression(4);
				SetIdx(mrIdx, shadow.X2Expression);
				shadow.X2Expression.Expression.Q[0] = c;
				shadow.X2Expression.Expression.Q[1] = s;
				shadow.X2Expression.Expression.Q[2 + (dir & 1)] = 0.5;
			}

			// Far shadow edge expressed through the rectangle's variables and shadow length, minus
			// the facade line's normal coordinate and startHeight.
			shadow.YExpression = new QuadraticExpression(4);
			SetIdx(mrIdx, shadow.YExpression);
			shadow.YExpression.Expression.Q[0] = -s;
			shadow.YExpression.Expression.Q[1] = c;
			shadow.YExpression.Expression.Q[3 - (dir & 1)] = 0.5;
			shadow.YExpression.Expression.R = offsetLength;
			shadow.YExpression -= (ptQE1.Item2 * c - ptQE1.Item1 * s);
			shadow.YExpression.Expression.R -= startHeight;
			// When Y was clipped by the band's top, the constant is shifted by how far the
			// unclipped far edge passes the facade line plus endHeight. At the current values, the
			// expression then matches the clipped Y while keeping its variable terms.
			if (Math.Abs(shadow.Y - (endHeight - startHeight)) < Settings.NumericThreshold)
			{
				shadow.YExpression.Expression.R -= -mr.X * s + mr.Y * c + ((dir & 1) == 0 ? mr.Size2 : mr.Size1) * 0.5
					+ offsetLength - (-pt1.X * s + pt1.Y * c + endHeight);
			}

			return shadow;
		}

		/// <summary>
		/// Rectangle k owns variables 4k to 4k+3. For example, index 2 maps to 8, 9, 10, 11.
		/// </summary>
		private static void SetIdx(int mrIdx, QuadraticExpression qe)
		{
			for (var i = 0; i < 4; i++)
			{
				qe.VariableIndices[i] = (mrIdx << 2) + i;
			}
		}

		/// <summary>
		/// True when the shadow spans the whole gap, with NumericThreshold slack at both ends.
		/// </summary>
		private bool Include(Tuple<QuadraticExpression, float> x1, Tuple<QuadraticExpression, float> x2, InnerShadow innerShadow)
		{
			return innerShadow.X1 - Settings.NumericThreshold <= x1.Item2 && x2.Item2 <= innerShadow.X2 + Settings.NumericThreshold;
		}

		/// <summary>
		/// One clipped shadow on a facade: numeric extent and depth, plus expressions that are only
		/// set on the GenerateExpression path.
		/// </summary>
		private class InnerShadow
		{
			public QuadraticExpression X1Expression { get; set; }
			public QuadraticExpression X2Expression { get; set; }
			public QuadraticExpression YExpression { get; set; }

			public float X1 { get; set; }
			public float X2 { get; set; }
			public float Y { get; set; }
		}
	
		/// <summary>
		/// Without ForceRealValue the base result is returned. Otherwise the ratio is computed
		/// directly from the current geometry. For example, one 4 wide strip of depth 9 on a 10 × 9
		/// facade gives 324 / 810 = 0.4.
		/// </summary>
		public override List<float> CalCurrentValue()
		{
			if (!ForceRealValue)
			{
				return base.CalCurrentValue();
			}

			float sum = 0;

			FacadeSegment.Building = Building;
			FacadeSegment.Segment();

			var boundarys = FacadeSegment.Boundarys;

			var shapeHeight = Building.Shapes[0].Height / Building.Shapes[0].Floors;
			float totalArea = 0;

			foreach (var facade in FacadeSegment.Facades)
			{
				var pt1 = facade.Point1;
				var pt2 = facade.Point2;

				int dir = (int)Math.Floor((Math.Atan2(pt2.Y - pt1.Y, pt2.X - pt1.X) + Settings.NumericAngleThreshold
					) / (Math.PI * 0.5));
				if (dir < 0)
				{
					dir += 4;
				}

				var shadows = new List<InnerShadow>();
				foreach (var shape in Building.Shapes)
				{
					var rect = shape as MassRectangle;
					if (rect != null && InFrontOf(rect, dir, pt1, pt2))
					{
						var rectShadow = GenerateShadow(rect, dir, pt1, pt2);
						var facadeShadow = GenerateShadow(pt1, pt2, dir, shapeHeight * facade.StartFloor, shapeHeight * (facade.EndFloor + 1));
						var intersectShadow = Intersect(rectShadow, facadeShadow, dir, pt1, pt2);
						if (intersectShadow != null)
						{
							var shadow = CalculateShadow(intersectShadow, dir, pt1, pt2, shapeHeight * facade.StartFloor, shapeHeight * (facade.EndFloor + 1));
							shadows.Add(shadow);
						}
					}
				}

				var tmpX12 = new List<float>();

				foreach (var innerShadow in shadows)
				{
					if (!tmpX12.Any(x => Math.Abs(x - innerShadow.X1) < Settings.NumericThreshold))
					{
						tmpX12.Add(innerShadow.X1);
					}

					if (!tmpX12.Any(x => Math.Abs(x - innerShadow.X2) < Settings.NumericThreshold))
					{
						tmpX12.Add(innerShadow.X2);
					}
				}

				tmpX12.Sort();

				for (var i = 0; i < tmpX12.Count - 1; i++)
				{
					float maxY = 0;
					foreach (var shadow in shadows)
					{
						if (Include(tmpX12[i], tmpX12[i + 1], shadow) && shadow.Y > maxY)
						{
							maxY = shadow.Y;
						}
					}

					if (maxY > 0)
					{
						// Numeric counterpart of the linearised term: width times squared depth.
						sum += (tmpX12[i + 1] - tmpX12[i]) * maxY * maxY;
					}
				}

				var length = (facade.EndFloor + 1 - facade.StartFloor) * shapeHeight;
				totalArea += new MassLine(pt1, pt2).Length * length * length;
			}

			sum /= totalArea;

			return new List<float>()
			{
				sum
			};
		}

		/// <summary>
		/// Same measurement as the expression overload, without building expressions.
		/// </summary>
		private InnerShadow CalculateShadow(PointF[] intersectShadow, int dir, PointF pt1, PointF pt2,
			float startHeight, float endHeight)
		{
			var shadow = new InnerShadow();
			var angle = Math.Atan2(pt2.Y - pt1.Y, pt2.X - pt1.X);
			var s = Angle.Round(Math.Sin(angle));
			var c = Angle.Round(Math.Cos(angle));

			shadow.X1 = (float)(intersectShadow[3].X * c + intersectShadow[3].Y * s);
			shadow.X2 = (float)(intersectShadow[2].X * c + intersectShadow[2].Y * s);
			shadow.Y = (float)(-(intersectShadow[3].X - pt1.X) * s + (intersectShadow[3].Y - pt1.Y) * c) - startHeight;


			return shadow;
		}

		private bool Include(float x1, float x2, InnerShadow innerShadow)
		{
			return innerShadow.X1 - Settings.NumericThreshold <= x1 && x2 <= innerShadow.X2 + Settings.NumericThreshold;
		}
	}
}
