/*
 * Keeps a triangle as a base point plus two edge vectors A and B, and keeps it in step with a
 * concrete triangle shape in both directions. UpdateShape reads the concrete shape's anchor points
 * into the base point and vectors. OnMassChanged writes position, size and rotation back to the
 * shape, re-derives B or A where the shape type fixes an angle, and rebuilds the three Points and
 * Lines. GenerateConstraints turns the shape type and its locked properties into quadratic
 * constraints over the six variables from GetVars, and the index and variable-name helpers map the
 * shape's points and lines onto those variables. The insideChanged flag, shared by the setters,
 * UpdateShape and OnMassChanged, blocks writes while a sync is running.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using ProceduralMass.Mass.Shape;
using ProceduralMass.Optimization;

namespace ProceduralMass.Mass.AbstractShape
{
    /// <summary>
    /// ExpandableObjectConverter lets a property grid expand this object into its public
    /// properties.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class MassAbstractTriangle : MassAbstractShape
    {
        /// <summary>
        /// Setting any of the three geometry properties stores the value and runs OnMassChanged at
        /// once; while a sync is in progress the assignment is dropped without effect.
        /// </summary>
        public MassPoint BasePoint
        {
            get { return _basePoint; }
            set
            {
                if (insideChanged) return;
                _basePoint = value;
                OnMassChanged();
            }
        }
        public MassVector VectorA
        {
            get { return _vectorA; }
            set
            {
                if (insideChanged) return;
                _vectorA = value;
                OnMassChanged();
            }
        }
        public MassVector VectorB
        {
            get { return _vectorB; }
            set
            {
                if (insideChanged) return;
                _vectorB = value;
                OnMassChanged();
            }
        }
        /// <summary>
        /// Re-entry guard that is true only from the start to the end of OnMassChanged; while it is
        /// set, the property setters, UpdateShape and nested OnMassChanged calls all return without
        /// doing anything.
        /// </summary>
        private bool insideChanged;

        /// <summary>
        /// Also ignored during a sync, so a call arriving while OnMassChanged writes to Shape
        /// cannot overwrite the vectors being pushed out.
        /// </summary>
        public override void UpdateShape(MassShape shape)
        {
            if (insideChanged) return;
            Shape = shape;
            MassPoint[] anchers = shape.GetAncherPoints();
            switch (shape.ShapeType)
            {
                // The base is anchor 1, A runs to anchor 2 and B runs to anchor 0; GetPointIndex's
                // (value + 2) % 3 mapping follows this order.
                case MassShapeType.GeneralTriangle:
                    _basePoint = anchers[1];
                    _vectorA = anchers[2] - anchers[1];
                    _vectorB = anchers[0] - anchers[1];
                    break;
                case MassShapeType.RightTriangle:
                    // The base point is the shape's own X/Y, the same point OnMassChanged writes
                    // back for right triangles.
                    _basePoint = new MassPoint(shape.X, shape.Y);
                    _vectorA = anchers[0] - _basePoint;
                    _vectorB = anchers[1] - _basePoint;
                    break;
                case MassShapeType.EquilateralTriangle:
                    _basePoint = anchers[0];
                    _vectorA = anchers[1] - anchers[0];
                    _vectorB = anchers[2] - anchers[0];
                    break;
            }
            // For any shape type not handled above, the vectors stay as they were and only Points
            // and Lines are rebuilt.
            OnMassChanged();
        }

        public override void OnMassChanged()
        {
            if (insideChanged) return;
            // Set before Shape is touched, so any call back into this object while Shape is being
            // written is ignored.
            insideChanged = true;

            if (Shape != null)
            {
                //更新图形对应的传统形状shape
                switch (Shape.ShapeType)
                {
                    case MassShapeType.GeneralTriangle:
                        // The shape's position is the midpoint of edge A.
                        Shape.X = BasePoint.X + VectorA.X / 2;
                        Shape.Y = BasePoint.Y + VectorA.Y / 2;
                        // foot is B·A / |A|, the length of B's projection onto A; Foot stores it
                        // relative to the midpoint, and Altitude is the length of B minus that
                        // projection. Example: A = (4, 0), B = (1, 3) gives Base 4, foot 1, Foot 1
                        // − 2 = −1 and Altitude |(0, 3)| = 3.
                        float foot = VectorB * VectorA / VectorA.Length;
                        (Shape as MassGeneralTriangle).Base = VectorA.Length;
                        (Shape as MassGeneralTriangle).Foot = foot - VectorA.Length / 2;
                        (Shape as MassGeneralTriangle).Altitude = (VectorB - VectorA / VectorA.Length * foot).Length;
                        // Rotation follows A, so the shape's base edge lies along A.
                        Shape.Rotation = VectorA.Direction;
                        break;
                    case MassShapeType.RightTriangle:
                        // The base point is the right-angle corner and becomes the shape's
                        // position.
                        Shape.X = BasePoint.X;
                        Shape.Y = BasePoint.Y;
                        switch ((Shape as MassRightTriangle).Direction)
                        {
                            case MassRightTriangle.RightTriangleDirection.Left:
                                {
                                    float vectorBLength = VectorB.Length;
                                    // B is replaced by (−Ay, Ax), a quarter turn of A, rescaled to
                                    // B's old length, so the right angle at the base point holds
                                    // whatever B was. For example, A = (3, 0) with |B| = 2 yields
                                    // B = (0, 2). The field is written directly because the setter
                                    // is blocked during the sync.
                                    _vectorB = new MassVector(-VectorA.Y, VectorA.X) / VectorA.Length * vectorBLength;
                                    (Shape as MassRightTriangle).Base = VectorA.Length;
                                    (Shape as MassRightTriangle).Altitude = VectorB.Length;
                                    Shape.Rotation = VectorA.Direction;
                                } break;
                            case MassRightTriangle.RightTriangleDirection.Right:
                                {
                                    float vectorALength = VectorA.Length;
                                    // Mirror of the left case: A is rebuilt as (By, −Bx) with A's
                                    // old length, which keeps B the same quarter turn from A. Base
                                    // and Altitude swap roles, so Base is |B|.
                                    _vectorA = new MassVector(VectorB.Y, -VectorB.X) / VectorB.Length * vectorALength;
                                    (Shape as MassRightTriangle).Base = VectorB.Length;
                                    (Shape as MassRightTriangle).Altitude = VectorA.Length;
                                    // The rotation is B's direction turned half a turn: π is
                                    // subtracted from a positive angle and added to any other,
                                    // e.g. 0.5 becomes 0.5 − π.
                                    Shape.Rotation = VectorB.Direction + (VectorB.Direction > 0 ? -(float)Math.PI : (float)Math.PI);
                                } break;
                        }
                        break;
                    case MassShapeType.EquilateralTriangle:
                        // B is rebuilt as A rotated by 60 degrees (cos = 1/2, sin = h/2 with h =
                        // √3), so the triangle stays equilateral whatever B was; A = (2, 0) gives
                        // B = (1, 1.732).
                        float h = (float)Math.Sqrt(3.0);
                        _vectorB = new MassVector(_vectorA.X / 2 - _vectorA.Y * h / 2, _vectorA.X * h / 2 + _vectorA.Y / 2);
                        Shape.X = BasePoint.X + VectorA.X / 2;
                        Shape.Y = BasePoint.Y + VectorA.Y / 2;
                        (Shape as MassEquilateralTriangle).Side = VectorA.Length;
                        Shape.Rotation = VectorA.Direction;
                        break;
                }
            }
            //更新该抽象图形的Points和Lines
            Points = new MassPoint[3];
            // Points are the base, the tip of A and the tip of B, in that order; walking 0 → 1 → 2
            // → 0 goes once around the triangle.
            Points[0] = BasePoint;
            Points[1] = BasePoint + VectorA;
            Points[2] = BasePoint + VectorB;
            Lines = new MassAbstractLine[3];
            // Lines[0] runs along A from point 0 and Lines[2] runs along B − A from point 1.
            // Lines[1] runs along B from point 0, against the 0 → 1 → 2 → 0 walk, and it is the
            // one line built with false, matching GetLineCCW and GetLinePointIndex.
            Lines[0] = new MassAbstractLine(BasePoint, VectorA, true);
            Lines[1] = new MassAbstractLine(BasePoint, VectorB, false);
            Lines[2] = new MassAbstractLine(BasePoint + VectorA, VectorB - VectorA, true);

            // Cleared only at the very end, so the Shape writes and the Points/Lines rebuild all
            // happen with the setters blocked.
            insideChanged = false;
        }

        public override String ToString()
        {
            return "Abstract Triangle";
        }

        public override List<QuadraticConstraint> GenerateConstraints()
        {
            // Requires Shape to be set, since its type and locks are read directly. The second
            // constructor argument is true for each equality below (perpendicular legs, equal
            // sides, locked values) and false for the sign conditions.
            List<QuadraticConstraint> con = new List<QuadraticConstraint>();

            //首先生成图形的基本约束（三角形的约束与多边形的约束略有不同，整体的输出方向可能发生变化）
            string[] vars = GetVars();
            //叉积大于0
            QuadraticConstraint con1 = new QuadraticConstraint(vars, false);
            // The coefficients −1 on Xa·Yb and +1 on Xb·Ya form the negated cross product of A and
            // B, keeping B on the same side of A as with the default vectors (1, 0) and (0, 1).
            con1.P[GetVar("Xa"), GetVar("Yb")] = -1;
            con1.P[GetVar("Xb"), GetVar("Ya")] = 1;
            con.Add(con1);
            if (Shape.ShapeType == MassShapeType.RightTriangle)
            {
                // A · B = 0: the legs from the base point stay perpendicular, matching the
                // quarter-turn rebuild in OnMassChanged.
                QuadraticConstraint con2 = new QuadraticConstraint(vars, true);
                con2.P[GetVar("Xa"), GetVar("Xb")] = 1;
                con2.P[GetVar("Ya"), GetVar("Yb")] = 1;
                con.Add(con2);
            }
            if (Shape.ShapeType == MassShapeType.EquilateralTriangle)
            {
                // con2 ties A · B to |A|² and con3 ties it to |B|² with the same coefficients, so
                // together they force |A| = |B| and fix the angle between A and B.
                QuadraticConstraint con2 = new QuadraticConstraint(vars, true);
                con2.P[GetVar("Xa"), GetVar("Xb")] = 2;
                con2.P[GetVar("Ya"), GetVar("Yb")] = 2;
                con2.P[GetVar("Xa"), GetVar("Xa")] = -2;
                con2.P[GetVar("Ya"), GetVar("Ya")] = -2;
                con.Add(con2);
                QuadraticConstraint con3 = new QuadraticConstraint(vars, true);
                con3.P[GetVar("Xa"), GetVar("Xb")] = 2;
                con3.P[GetVar("Ya"), GetVar("Yb")] = 2;
                con3.P[GetVar("Xb"), GetVar("Xb")] = -2;
                con3.P[GetVar("Yb"), GetVar("Yb")] = -2;
                con.Add(con3);
            }
            //上方向一致
            if (Shape.GetLocked("Rotation"))
            {
                // With rotation locked, con4 sets the cross product of the new A with the current
                // A to zero, so A stays parallel to it. con5 and con6 weight each component by the
                // negated current one, in the same sign style as con1, so A cannot point the
                // opposite way.
                QuadraticConstraint con4 = new QuadraticConstraint(vars, true);
                con4.Q[GetVar("Xa")] = VectorA.Y;
                con4.Q[GetVar("Ya")] = -VectorA.X;
                con.Add(con4);
                QuadraticConstraint con5 = new QuadraticConstraint(vars, false);
                con5.Q[GetVar("Xa")] = -VectorA.X;
                con.Add(con5);
                QuadraticConstraint con6 = new QuadraticConstraint(vars, false);
                con6.Q[GetVar("Ya")] = -VectorA.Y;
                con.Add(con6);
            }
            //X坐标和Y坐标
            if (Shape.GetLocked("X"))
            {
                QuadraticConstraint con7 = new QuadraticConstraint(vars, true);
                // Locked X pins the shape's X (Xv + Xa/2, or Xv for a right triangle) to Shape.X.
                con7.Q[GetVar("Xv")] = 1;
                con7.Q[GetVar("Xa")] = Shape.ShapeType == MassShapeType.RightTriangle ? 0 : 0.5;
                con7.Q[GetVar("Xb")] = 0;
                con7.R = -Shape.X;
                con.Add(con7);
            }
            if (Shape.GetLocked("Y"))
            {
                QuadraticConstraint con8 = new QuadraticConstraint(vars, true);
                con8.Q[GetVar("Yv")] = 1;
                con8.Q[GetVar("Ya")] = Shape.ShapeType == MassShapeType.RightTriangle ? 0 : 0.5;
                con8.Q[GetVar("Yb")] = 0;
                con8.R = -Shape.Y;
                con.Add(con8);
            }

            //然后生成特殊情况约束
            switch (Shape.ShapeType)
            {
                // Locked lengths fix a squared length to the shape's stored value: Base constrains
                // |A|, Side1 constrains |B| and Side2 constrains |B − A|, the edge from the tip of
                // A to the tip of B.
                case MassShapeType.GeneralTriangle:
                    MassGeneralTriangle genTri = Shape as MassGeneralTriangle;
                    if (Shape.GetLocked("Base"))
                    {
                        QuadraticConstraint con9 = new QuadraticConstraint(vars, true);
                        con9.P[GetVar("Xa"), GetVar("Xa")] = 2;
                        con9.P[GetVar("Ya"), GetVar("Ya")] = 2;
                        // With Base locked at 4, R is −16, so the squared length of A must stay
                        // 16.
                        con9.R = -genTri.Base * genTri.Base;
                        con.Add(con9);
                    }
                    if (Shape.GetLocked("Side1"))
                    {
                        QuadraticConstraint con10 = new QuadraticConstraint(vars, true);
                        con10.P[GetVar("Xb"), GetVar("Xb")] = 2;
                        con10.P[GetVar("Yb"), GetVar("Yb")] = 2;
                        con10.R = -genTri.Side1 * genTri.Side1;
                        con.Add(con10);
                    }
                    if (Shape.GetLocked("Side2"))
                    {
                        QuadraticConstraint con11 = new QuadraticConstraint(vars, true);
                        con11.P[GetVar("Xa"), GetVar("Xa")] = 2;
                        con11.P[GetVar("Xb"), GetVar("Xb")] = 2;
                        con11.P[GetVar("Xa"), GetVar("Xb")] = -2;
                        con11.P[GetVar("Ya"), GetVar("Ya")] = 2;
                        con11.P[GetVar("Yb"), GetVar("Yb")] = 2;
                        con11.P[GetVar("Ya"), GetVar("Yb")] = -2;
                        con11.R = -genTri.Side2 * genTri.Side2;
                        con.Add(con11);
                    }
                    break;
                case MassShapeType.RightTriangle:
                    MassRightTriangle rigTri = Shape as MassRightTriangle;
                    // Which vector carries Base and Altitude depends on Direction, exactly as
                    // OnMassChanged assigns them: Left uses |A| for Base and |B| for Altitude, and
                    // Right uses the reverse.
                    if (Shape.GetLocked("Base"))
                    {
                        if (rigTri.Direction == MassRightTriangle.RightTriangleDirection.Left)
                        {
                            QuadraticConstraint con9 = new QuadraticConstraint(vars, true);
                            con9.P[GetVar("Xa"), GetVar("Xa")] = 2;
                            con9.P[GetVar("Ya"), GetVar("Ya")] = 2;
                            con9.R = -rigTri.Base * rigTri.Base;
                            con.Add(con9);
                        }
                        else
                        {
                            QuadraticConstraint con10 = new QuadraticConstraint(vars, true);
                            con10.P[GetVar("Xb"), GetVar("Xb")] = 2;
                            con10.P[GetVar("Yb"), GetVar("Yb")] = 2;
                            con10.R = -rigTri.Base * rigTri.Base;
                            con.Add(con10);
                        }
                    }
                    if (Shape.GetLocked("Altitude"))
                    {
                        if (rigTri.Direction == MassRightTriangle.RightTriangleDirection.Left)
                        {
                            QuadraticConstraint con10 = new QuadraticConstraint(vars, true);
                            con10.P[GetVar("Xb"), GetVar("Xb")] = 2;
                            con10.P[GetVar("Yb"), GetVar("Yb")] = 2;
                            con10.R = -rigTri.Altitude * rigTri.Altitude;
                            con.Add(con10);
                        }
                        else
                        {
                            QuadraticConstraint con9 = new QuadraticConstraint(vars, true);
                            con9.P[GetVar("Xa"), GetVar("Xa")] = 2;
                            con9.P[GetVar("Ya"), GetVar("Ya")] = 2;
                            con9.R = -rigTri.Altitude * rigTri.Altitude;
                            con.Add(con9);
                        }
                    }
                    if (Shape.GetLocked("Angle"))
                    {
                        // Keeps |A|² − ratio·|B|² at zero, with ratio taken from the current
                        // vectors, so the legs keep their proportion and the acute angles stay
                        // put. Legs 3 and 4 give a ratio of 0.5625, so any solution keeps |A| :
                        // |B| at 3 : 4.
                        float ratio = VectorA.Length * VectorA.Length / VectorB.Length / VectorB.Length;
                        QuadraticConstraint con12 = new QuadraticConstraint(vars, true);
                        con12.P[GetVar("Xa"), GetVar("Xa")] = 2;
                        con12.P[GetVar("Ya"), GetVar("Ya")] = 2;
                        con12.P[GetVar("Xb"), GetVar("Xb")] = -2 * ratio;
                        con12.P[GetVar("Yb"), GetVar("Yb")] = -2 * ratio;
                        con.Add(con12);
                    }
                    break;
                case MassShapeType.EquilateralTriangle:
                    MassEquilateralTriangle equTri = Shape as MassEquilateralTriangle;
                    // Only A's length is constrained here; con2 and con3 above already make B
                    // match it.
                    if (Shape.GetLocked("Side"))
                    {
                        QuadraticConstraint con13 = new QuadraticConstraint(vars, true);
                        con13.P[GetVar("Xa"), GetVar("Xa")] = 2;
                        con13.P[GetVar("Ya"), GetVar("Ya")] = 2;
                        con13.R = -equTri.Side * equTri.Side;
                        con.Add(con13);
                    }
                    break;
            }
            return con;
        }

        public override string[] GetVars()
        {
            // The variable order is the base point, then A, then B; the constraints above index
            // their P and Q entries by these same names.
            return new string[] { GetVar("Xv"), GetVar("Yv"), GetVar("Xa"), GetVar("Ya"), GetVar("Xb"), GetVar("Yb") };
        }

        public override int GetPointIndex(int value)
        {
            // Maps a point index of the concrete shape to one of this triangle's Points. For a
            // general triangle, (value + 2) % 3 sends 0 → 2, 1 → 0 and 2 → 1, matching
            // UpdateShape, where anchor 1 became the base, anchor 2 the tip of A and anchor 0 the
            // tip of B. Any other shape type throws.
            switch (Shape.ShapeType)
            {
                case MassShapeType.GeneralTriangle:
                    return (value + 2) % 3;
                case MassShapeType.RightTriangle:
                case MassShapeType.EquilateralTriangle:
                    return value;
                default:
                    throw new ArgumentException();
            }
        }

        public override int GetLineIndex(int value)
        {
            // Returns the line leaving that point on the 0 → 1 → 2 → 0 walk: point 0 starts
            // Lines[0] (A), point 1 starts Lines[2] (B − A), and point 2 is where the reversed
            // Lines[1] (B) ends.
            switch (GetPointIndex(value))
            {
                case 0:
                    return 0;
                case 1:
                    return 2;
                case 2:
                    return 1;
                default:
                    throw new ArgumentException();
            }
        }

        public override string[] GetPointVar(int index, string str, out int[] sign)
        {
            // Names the variables whose sum gives coordinate str of a point: point 0 is the base
            // alone, point 1 is base + A and point 2 is base + B, all with sign +1. With str "X"
            // and Shape.ID 5, point 1 yields "Xv5" and "Xa5".
            switch (index)
            {
                case 0:
                    sign = new int[] { 1 };
                    return new string[] { String.Format("{0}v{1}", str, Shape.ID) };
                case 1:
                    sign = new int[] { 1, 1 };
                    return new string[] { String.Format("{0}v{1}", str, Shape.ID), String.Format("{0}a{1}", str, Shape.ID) };
                case 2:
                    sign = new int[] { 1, 1 };
                    return new string[] { String.Format("{0}v{1}", str, Shape.ID), String.Format("{0}b{1}", str, Shape.ID) };
                default:
                    throw new ArgumentException();
            }
        }

        public override int GetLinePointIndex(int lineIndex)
        {
            // Gives the point where each entry of Lines starts: Lines[0] and Lines[1] start at the
            // base, and Lines[2] starts at the tip of A.
            switch (lineIndex)
            {
                case 0:
                    return 0;
                case 1:
                    return 0;
                case 2:
                    return 1;
                default:
                    throw new ArgumentException();
            }
        }

        public override bool GetLineCCW(int lineIndex)
        {
            // Same flags as passed when the Lines were built; only Lines[1], which runs from the
            // base along B, is stored against the walk round the triangle.
            switch (lineIndex)
            {
                case 0:
                    return true;
                case 1:
                    return false;
                case 2:
                    return true;
                default:
                    throw new ArgumentException();
            }
        }

        public override string[] GetLineDirVar(int index, string str, out int[] sign)
        {
            // Direction variables of each line: A for Lines[0], B for Lines[1], and B − A (sign −1
            // on A, +1 on B) for Lines[2].
            switch (index)
            {
                case 0:
                    sign = new int[] { 1 };
                    return new string[] { String.Format("{0}a{1}", str, Shape.ID) };
                case 1:
                    sign = new int[] { 1 };
                    return new string[] { String.Format("{0}b{1}", str, Shape.ID) };
                case 2:
                    sign = new int[] { -1, 1 };
                    return new string[] { String.Format("{0}a{1}", str, Shape.ID), String.Format("{0}b{1}", str, Shape.ID) };
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// The defaults form a unit right triangle at the origin, with A × B = 1, so the
        /// cross-product sign constraint already holds.
        /// </summary>
        private MassPoint _basePoint = new MassPoint(0, 0);
        private MassVector _vectorA = new MassVector(1, 0);
        private MassVector _vectorB = new MassVector(0, 1);
    }
}
