/*
 * Models a parallelogram mass as a base point plus two edge vectors A and B, and keeps it in step
 * with a linked MassShape whose type may be rectangle, rhombus, square or parallelogram. Property
 * setters and UpdateShape both lead into OnMassChanged, which rebuilds the four corner points and
 * four lines, bends B to fit the shape type, and writes the center, sizes, angle and rotation back
 * onto the shape. GenerateConstraints turns the shape type and its locked properties into
 * quadratic constraints over six variables: the base point and the components of A and B. The
 * index helpers translate outline order into the stored point and line order and name the
 * variables behind each corner and edge.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ProceduralMass.Optimization;
using ProceduralMass.Mass.Shape;

namespace ProceduralMass.Mass.AbstractShape
{
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class MassAbstractParallelogram : MassAbstractShape
	{
		// Variables
		private MassPoint _basePoint = new MassPoint(0f, 0f);
		private MassVector _vectorA = new MassVector(1f, 0f);
		private MassVector _vectorB = new MassVector(0f, 1f);
		/// <summary>
		/// Each setter stores the value and rebuilds; a write that arrives while OnMassChanged is
		/// running is dropped, not deferred.
		/// </summary>
		public MassPoint BasePoint
		{
			get { return _basePoint; }
			set
			{
				if (insideChanged)
					return;
				_basePoint = value;
				OnMassChanged();
			}
		}
		public MassVector VectorA
		{
			get { return _vectorA; }
			set
			{
				if (insideChanged)
					return;
				_vectorA = value;
				OnMassChanged();
			}
		}
		public MassVector VectorB
		{
			get { return _vectorB; }
			set
			{
				if (insideChanged)
					return;
				_vectorB = value;
				OnMassChanged();
			}
		}

		/// <summary>
		/// Adopts the shape and rebuilds the vectors from its anchor points: A runs from the first
		/// anchor to the second and B from the first to the fourth, so at least four points are
		/// needed. Fields are written directly so the setters don't trigger three rebuilds;
		/// OnMassChanged then runs once.
		/// </summary>
		public override void UpdateShape(MassShape shape)
		{
			if (insideChanged)
				return;
			this.Shape = shape;
			MassPoint[] points = shape.GetAncherPoints();
			_basePoint = points[0];
			_vectorA = points[1] - points[0];
			_vectorB = points[3] - points[0];
			OnMassChanged();
		}
		/// <summary>
		/// Re-entry guard held for the length of OnMassChanged; the setters, UpdateShape and
		/// OnMassChanged itself all return early while it is true.
		/// </summary>
		bool insideChanged = false;
		/// <summary>
		/// Points are stored as base, base+A, base+B, base+A+B. Lines are stored as A from the
		/// base, B from the base, A from base+B and B from base+A. The index helpers below
		/// translate between this order and the order around the outline.
		/// </summary>
		public override void OnMassChanged()
		{
			if (insideChanged)
				return;
			insideChanged = true;
			Points = new MassPoint[4];
			Points[0] = BasePoint;
			Points[1] = BasePoint + VectorA;
			Points[2] = BasePoint + VectorB;
			Points[3] = BasePoint + VectorA + VectorB;
			Lines = new MassAbstractLine[4];
			Lines[0] = new MassAbstractLine(BasePoint, VectorA, true);
			Lines[1] = new MassAbstractLine(BasePoint, VectorB, false);
			Lines[2] = new MassAbstractLine(BasePoint + VectorB, VectorA, false);
			Lines[3] = new MassAbstractLine(BasePoint + VectorA, VectorB, true);
			// Construction
			{
				// The shape type is enforced by correcting _vectorB after Points and Lines have
				// been built. The points and lines that depend on B are then rebuilt from it.
				if (Shape != null)
				{
					switch (Shape.ShapeType)
					{
						case MassShapeType.Rectangle:
							// Rectangle: B becomes A turned 90 degrees, normalized, then scaled
							// back to B's old length. For example, A=(2,0) and B=(1,3) (length
							// about 3.162) give B=(0,3.162).
							float length = VectorB.Length;
							_vectorB = new MassVector(-VectorA.Y, VectorA.X) / VectorA.Length * length;
							break;
						// Rhombus: B keeps its direction and is scaled to A's length. For example,
						// A=(2,0) and B=(0,4) are scaled by 2/4, so B=(0,2).
						case MassShapeType.Rhombus:
							_vectorB *= VectorA.Length / VectorB.Length;
							break;
						// Square: B is A turned 90 degrees, so it has the same length and is
						// perpendicular to A.
						case MassShapeType.Square:
							_vectorB = new MassVector(-VectorA.Y, VectorA.X);
							break;
						case MassShapeType.Parallelogram:
							break;
						default:
							break;
					}
					Points[2] = BasePoint + VectorB;
					Points[3] = BasePoint + VectorA + VectorB;
					Lines[1] = new MassAbstractLine(BasePoint, VectorB, false);
					Lines[2] = new MassAbstractLine(BasePoint + VectorB, VectorA, false);
					Lines[3] = new MassAbstractLine(BasePoint + VectorA, VectorB, true);
					// The shape's center is the middle of the parallelogram. For example, base
					// (0,0), A=(4,0) and B=(0,2) give (2,1).
					Shape.X = BasePoint.X + VectorA.X / 2f + VectorB.X / 2f;
					Shape.Y = BasePoint.Y + VectorA.Y / 2f + VectorB.Y / 2f;
					switch (Shape.ShapeType)
					{
						// Rectangle sizes are the two edge lengths, and its rotation follows A.
						case MassShapeType.Rectangle:
							(Shape as MassRectangle).Size1 = VectorA.Length;
							(Shape as MassRectangle).Size2 = VectorB.Length;
							Shape.Rotation = VectorA.Direction;
							break;
						// A*B yields a scalar used as the dot product, so Angle is the angle
						// between A and B, in radians, from acos of their normalized dot product.
						case MassShapeType.Parallelogram:
							(Shape as MassParallelogram).Base = VectorA.Length;
							(Shape as MassParallelogram).Angle = (float)Math.Acos(((VectorA * VectorB) / VectorA.Length) / VectorB.Length);
							(Shape as MassParallelogram).Side = VectorB.Length;
							Shape.Rotation = VectorA.Direction;
							break;
						// Rhombus Angle is π minus the angle between A and B, and Rotation follows
						// the diagonal A+B from the base point rather than A. For example, A=(1,0)
						// and B=(0,1) give Angle π/2 and a rotation along (0.5,0.5).
						case MassShapeType.Rhombus:
							(Shape as MassRhombus).Side = VectorA.Length;
							(Shape as MassRhombus).Angle = (float)(Math.PI - Math.Acos(((VectorA * VectorB) / VectorA.Length) / VectorB.Length));
							Shape.Rotation = ((VectorA + VectorB) / 2f).Direction;
							break;
						case MassShapeType.Square:
							(Shape as MassSquare).Size = VectorA.Length;
							Shape.Rotation = VectorA.Direction;
							break;
						default:
							break;
					}
				}
			}
			insideChanged = false;
		}
		public override string ToString()
		{
			return "Abstract Parallelogram";
		}
		/// <summary>
		/// The current A, B and Shape values are copied in as coefficients, so the list reflects
		/// the mass only as it was when called. In each constraint, P holds quadratic terms over
		/// pairs of variables, Q holds linear terms and R holds the constant.
		/// </summary>
		public override List<QuadraticConstraint> GenerateConstraints()
		{
			List<QuadraticConstraint> result = new List<QuadraticConstraint>();
			string[] vars = GetVars();
			// Enclosure constraint
			{
				// Pairs Xa*Yb and Xb*Ya with opposite signs, the cross product of A and B, which
				// carries the parallelogram's orientation and signed area.
				var qc = new QuadraticConstraint(vars, false);
				qc.P[GetVar("Xa"), GetVar("Yb")] = -1;
				qc.P[GetVar("Xb"), GetVar("Ya")] = 1;
				result.Add(qc);
			}
			// Orthogonal constraint
			if (Shape.ShapeType == MassShapeType.Rectangle || Shape.ShapeType == MassShapeType.Square)
			{
				// Xa*Xb + Ya*Yb is the dot product of A and B, which is zero exactly when B is
				// perpendicular to A.
				var qc = new QuadraticConstraint(vars, true);
				qc.P[GetVar("Xa"), GetVar("Xb")] = 1;
				qc.P[GetVar("Ya"), GetVar("Yb")] = 1;
				result.Add(qc);
			}
			// Isometric constraint
			if (Shape.ShapeType == MassShapeType.Rhombus || Shape.ShapeType == MassShapeType.Square)
			{
				// Equal and opposite diagonal weights give |A|² against |B|², matching the two
				// edge lengths.
				var qc = new QuadraticConstraint(vars, true);
				qc.P[GetVar("Xa"), GetVar("Xa")] = 2;
				qc.P[GetVar("Ya"), GetVar("Ya")] = 2;
				qc.P[GetVar("Xb"), GetVar("Xb")] = -2;
				qc.P[GetVar("Yb"), GetVar("Yb")] = -2;
				result.Add(qc);
			}
			// Rotation constraint
			if (Shape.GetLocked("Rotation"))
			{
				// The rhombus measures rotation along the diagonal A+B, so each term uses the
				// current A+B and acts on both vectors. The constraints follow the same pattern as
				// in the branch below.
				if (Shape is MassRhombus)
				{
					var qc = new QuadraticConstraint(vars, true);
					qc.Q[GetVar("Xa")] = VectorA.Y + VectorB.Y;
					qc.Q[GetVar("Xb")] = VectorA.Y + VectorB.Y;
					qc.Q[GetVar("Ya")] = -VectorA.X - VectorB.X;
					qc.Q[GetVar("Yb")] = -VectorA.X - VectorB.X;
					result.Add(qc);
					qc = new QuadraticConstraint(vars, false);
					qc.Q[GetVar("Xa")] = -VectorA.X - VectorB.X;
					qc.Q[GetVar("Xb")] = -VectorA.X - VectorB.X;
					result.Add(qc);
					qc = new QuadraticConstraint(vars, false);
					qc.Q[GetVar("Ya")] = -VectorA.Y - VectorB.Y;
					qc.Q[GetVar("Yb")] = -VectorA.Y - VectorB.Y;
					result.Add(qc);
				}
				else
				{
					{
						// Ay*Xa − Ax*Ya is the cross product of the current A with the variable A,
						// which is zero exactly when they are parallel.
						var qc = new QuadraticConstraint(vars, true);
						qc.Q[GetVar("Xa")] = VectorA.Y;
						qc.Q[GetVar("Ya")] = -VectorA.X;
						result.Add(qc);
					}
					{
						// These two use the other flag and weight Xa and Ya by the negated current
						// components, so they act on each component's sign relative to the current
						// direction.
						var qc = new QuadraticConstraint(vars, false);
						qc.Q[GetVar("Xa")] = -VectorA.X;
						result.Add(qc);
					}
					{
						var qc = new QuadraticConstraint(vars, false);
						qc.Q[GetVar("Ya")] = -VectorA.Y;
						result.Add(qc);
					}
				}
			}
			// X constraint
			if (Shape.GetLocked("X"))
			{
				// Xv + Xa/2 + Xb/2 is the same center formula OnMassChanged writes to Shape.X. For
				// example, with X locked at 5, base x 1 and A and B x-parts 4 and 4, 1+2+2−5 = 0.
				var qc = new QuadraticConstraint(vars, true);
				qc.Q[GetVar("Xv")] = 1;
				qc.Q[GetVar("Xa")] = 0.5f;
				qc.Q[GetVar("Xb")] = 0.5f;
				qc.R = -Shape.X;
				result.Add(qc);
			}
			// Y constraint
			if (Shape.GetLocked("Y"))
			{
				var qc = new QuadraticConstraint(vars, true);
				qc.Q[GetVar("Yv")] = 1;
				qc.Q[GetVar("Ya")] = 0.5f;
				qc.Q[GetVar("Yb")] = 0.5f;
				qc.R = -Shape.Y;
				result.Add(qc);
			}
			switch (Shape.ShapeType)
			{
				case MassShapeType.Rectangle:
					MassRectangle massRectangle = Shape as MassRectangle;
					// Size1 constraint
					if (Shape.GetLocked("Size1"))
					{
						// The 2s on Xa² and Ya² with R = −Size1² tie |A| to the locked Size1.
						// Size2, Base, Side and Size below follow the same pattern for their own
						// vector.
						var qc = new QuadraticConstraint(vars, true);
						qc.P[GetVar("Xa"), GetVar("Xa")] = 2;
						qc.P[GetVar("Ya"), GetVar("Ya")] = 2;
						qc.R = -massRectangle.Size1 * massRectangle.Size1;
						result.Add(qc);
					}
					// Size2 constraint
					if (Shape.GetLocked("Size2"))
					{
						var qc = new QuadraticConstraint(vars, true);
						qc.P[GetVar("Xb"), GetVar("Xb")] = 2;
						qc.P[GetVar("Yb"), GetVar("Yb")] = 2;
						qc.R = -massRectangle.Size2 * massRectangle.Size2;
						result.Add(qc);
					}
					break;
				case MassShapeType.Parallelogram:
					MassParallelogram massParallelogram = Shape as MassParallelogram;
					// Base constraint
					if (Shape.GetLocked("Base"))
					{
						var qc = new QuadraticConstraint(vars, true);
						qc.P[GetVar("Xa"), GetVar("Xa")] = 2;
						qc.P[GetVar("Ya"), GetVar("Ya")] = 2;
						qc.R = -massParallelogram.Base * massParallelogram.Base;
						result.Add(qc);
					}
					// Side constraint
					if (Shape.GetLocked("Side"))
					{
						var qc = new QuadraticConstraint(vars, true);
						qc.P[GetVar("Xb"), GetVar("Xb")] = 2;
						qc.P[GetVar("Yb"), GetVar("Yb")] = 2;
						qc.R = -massParallelogram.Side * massParallelogram.Side;
						result.Add(qc);
					}
					break;
				case MassShapeType.Rhombus:
					MassRhombus massRhombus = Shape as MassRhombus;
					// Side constraint
					if (Shape.GetLocked("Side"))
					{
						var qc = new QuadraticConstraint(vars, true);
						qc.P[GetVar("Xa"), GetVar("Xa")] = 2;
						qc.P[GetVar("Ya"), GetVar("Ya")] = 2;
						qc.R = -massRhombus.Side * massRhombus.Side;
						result.Add(qc);
					}
					// Diagonal1 constraint
					if (Shape.GetLocked("Diagonal1"))
					{
						// Terms expand |A+B|², the diagonal from the base point to base+A+B.
						// Diagonal2 flips the cross-term signs to get |A−B|².
						var qc = new QuadraticConstraint(vars, true);
						qc.P[GetVar("Xa"), GetVar("Xa")] = 2;
						qc.P[GetVar("Xb"), GetVar("Xb")] = 2;
						qc.P[GetVar("Xa"), GetVar("Xb")] = 2;
						qc.P[GetVar("Ya"), GetVar("Ya")] = 2;
						qc.P[GetVar("Yb"), GetVar("Yb")] = 2;
						qc.P[GetVar("Ya"), GetVar("Yb")] = 2;
						qc.R = -massRhombus.Diagonal1 * massRhombus.Diagonal1;
						result.Add(qc);
					}
					// Diagonal2 constraint
					if (Shape.GetLocked("Diagonal2"))
					{
						var qc = new QuadraticConstraint(vars, true);
						qc.P[GetVar("Xa"), GetVar("Xa")] = 2;
						qc.P[GetVar("Xb"), GetVar("Xb")] = 2;
						qc.P[GetVar("Xa"), GetVar("Xb")] = -2;
						qc.P[GetVar("Ya"), GetVar("Ya")] = 2;
						qc.P[GetVar("Yb"), GetVar("Yb")] = 2;
						qc.P[GetVar("Ya"), GetVar("Yb")] = -2;
						qc.R = -massRhombus.Diagonal2 * massRhombus.Diagonal2;
						result.Add(qc);
					}
					// Angle constraint
					if (Shape.GetLocked("Angle"))
					{
						// |A| appears twice in place of |A||B|. For a rhombus, OnMassChanged has
						// already scaled B to |A|, so this is the cosine of the angle between
						// them, and A·B − cos·|A|² holds that angle.
						float cos = (VectorA * VectorB) / VectorA.Length / VectorA.Length;
						var qc = new QuadraticConstraint(vars, true);
						qc.P[GetVar("Xa"), GetVar("Xb")] = 1;
						qc.P[GetVar("Ya"), GetVar("Yb")] = 1;
						qc.P[GetVar("Xa"), GetVar("Xa")] = 2 * -cos;
						qc.P[GetVar("Ya"), GetVar("Ya")] = 2 * -cos;
						result.Add(qc);
					}
					break;
				case MassShapeType.Square:
					MassSquare massSquare = Shape as MassSquare;
					// Size constraint
					if (Shape.GetLocked("Size"))
					{
						var qc = new QuadraticConstraint(vars, true);
						qc.P[GetVar("Xa"), GetVar("Xa")] = 2;
						qc.P[GetVar("Ya"), GetVar("Ya")] = 2;
						qc.R = -massSquare.Size * massSquare.Size;
						result.Add(qc);
					}
					break;
				default:
					break;
			}
			return result;
		}
		/// <summary>
		/// Fixed order: base point x and y, then A's x and y, then B's x and y.
		/// </summary>
		public override string[] GetVars()
		{
			return new string[] {
				GetVar("Xv"),
				GetVar("Yv"),
				GetVar("Xa"),
				GetVar("Ya"),
				GetVar("Xb"),
				GetVar("Yb")
				};
		}
		/// <summary>
		/// Maps a corner number walking around the outline (base, base+A, base+A+B, base+B) to its
		/// index in Points. For example, corner 2 maps to 3 because Points stores base+B before
		/// base+A+B.
		/// </summary>
		public override int GetPointIndex(int value)
		{
			switch (value)
			{
				case 0:
					return 0;
				case 1:
					return 1;
				case 2:
					return 3;
				case 3:
					return 2;
				default:
					throw new ArgumentException();
			}
		}
		/// <summary>
		/// Maps an outline edge number to Lines: 0 is A from the base, 1 is B from base+A, 2 is A
		/// from base+B and 3 is B from the base.
		/// </summary>
		public override int GetLineIndex(int value)
		{
			switch (value)
			{
				case 0:
					return 0;
				case 1:
					return 3;
				case 2:
					return 2;
				case 3:
					return 1;
				default:
					throw new ArgumentException();
			}
		}
		/// <summary>
		/// Indexed in Points order: each corner is the sum of the base variable and the edge
		/// variables leading to it, all with sign +1. str picks the coordinate; for example, "X"
		/// with Shape.ID 7 gives "Xv7", "Xa7" and "Xb7".
		/// </summary>
		public override string[] GetPointVar(int index, string str, out int[] sign)
		{
			switch (index)
			{
				case 0:
					sign = new int[] { 1 };
					return new string[] {
					string.Format("{0}v{1}", str, Shape.ID),
				};
				case 1:
					sign = new int[] { 1, 1 };
					return new string[] {
					string.Format("{0}v{1}", str, Shape.ID),
					string.Format("{0}a{1}", str, Shape.ID),
				};
				case 2:
					sign = new int[] { 1, 1 };
					return new string[] {
					string.Format("{0}v{1}", str, Shape.ID),
					string.Format("{0}b{1}", str, Shape.ID),
				};
				case 3:
					sign = new int[] { 1, 1, 1 };
					return new string[] {
					string.Format("{0}v{1}", str, Shape.ID),
					string.Format("{0}a{1}", str, Shape.ID),
					string.Format("{0}b{1}", str, Shape.ID),
				};
				default:
					throw new ArgumentException();
			}
		}
		/// <summary>
		/// Returns the index in Points of each line's start point, matching the start positions
		/// used when Lines is built.
		/// </summary>
		public override int GetLinePointIndex(int lineIndex)
		{
			switch (lineIndex)
			{
				case 0:
					return 0;
				case 1:
					return 0;
				case 2:
					return 2;
				case 3:
					return 1;
				default:
					throw new ArgumentException();
			}
		}
		/// <summary>
		/// Mirrors the flag given to each MassAbstractLine: true for the two edges whose stored
		/// direction runs the way the outline base, base+A, base+A+B, base+B is walked, false for
		/// the two that run against it.
		/// </summary>
		public override bool GetLineCCW(int lineIndex)
		{
			switch (lineIndex)
			{
				case 0:
					return true;
				case 1:
					return false;
				case 2:
					return false;
				case 3:
					return true;
				default:
					throw new ArgumentException();
			}
		}
		public override string[] GetLineDirVar(int index, string str, out int[] sign)
		{
			switch (index)
			{
				case 0:
					sign = new int[] { 1 };
					return new string[] {
					string.Format("{0}a{1}", str, Shape.ID),
				};
				case 1:
					sign = new int[] { 1 };
					return new string[] {
					string.Format("{0}b{1}", str, Shape.ID),
				};
				case 2:
					sign = new int[] { 1 };
					return new string[] {
					string.Format("{0}a{1}", str, Shape.ID),
				};
				case 3:
					sign = new int[] { 1 };
					return new string[] {
					string.Format("{0}b{1}", str, Shape.ID),
				};
				default:
					throw new ArgumentException();
			}
		}
	}
}
