/*
 * Answers whether a shape can be turned into another shape type in two directions: generalizing to
 * a broader type and specializing to a narrower one. Both checks refuse a conversion to the
 * shape's own type, then switch on the current type and the target type, so any pair not listed
 * returns false. Generalizing never looks at property values. Specializing casts the shape to its
 * concrete class and compares only the properties reported locked by GetLocked against the numeric
 * and angle thresholds in Settings, so an unlocked property never blocks a specialization.
 */
using System;
using System.Collections.Generic;
using ProceduralMass.Mass.Shape;
using ProceduralMass.Common;

namespace ProceduralMass.Mass
{
    public static class MassShapeConverter
    {
        /// <summary>
        /// Check if the specific type of shape can be generalized from a shape.
        /// </summary>
        /// <param name="shape">Original shape instance</param>
        /// <param name="type">Target shape type</param>
        public static bool CanGeneralize(MassShape shape, MassShapeType type)
        {
            // A same-type request is not a conversion, so it is refused before the type switch.
            if (shape.ShapeType == type)
                return false;

            // Only three generalizations are allowed: Rectangle to Parallelogram, Rhombus to
            // Parallelogram and RightTriangle to GeneralTriangle. Every other source or target
            // falls through to false.
            switch (shape.ShapeType)
            {
                case MassShapeType.Rectangle:
                    switch (type)
                    {
                        case MassShapeType.Parallelogram:
                            return true;
                        default:
                            return false;
                    }
                case MassShapeType.GeneralTriangle:
                    return false;
                case MassShapeType.RightTriangle:
                    switch (type)
                    {
                        case MassShapeType.GeneralTriangle:
                            return true;
                        default:
                            return false;
                    }
                case MassShapeType.Parallelogram:
                    return false;
                case MassShapeType.Rhombus:
                    switch (type)
                    {
                        case MassShapeType.Parallelogram:
                            return true;
                        default:
                            return false;
                    }
                default:
                    return false;
            }
        }

        /// <summary>
        /// Check if the specific type of shape can be specialized from a shape.
        /// </summary>
        /// <param name="shape">Original shape instance</param>
        /// <param name="type">Target shape type</param>
        public static bool CanSpecialize(MassShape shape, MassShapeType type)
        {
            if (shape.ShapeType == type)
                return false;

            // The allowed specializations are Rectangle to Rhombus, GeneralTriangle to
            // RightTriangle, Parallelogram to Rectangle or Rhombus, and Rhombus to Rectangle.
            switch (shape.ShapeType)
            {
                case MassShapeType.Rectangle:
                    switch (type)
                    {
                        case MassShapeType.Rhombus:
                            MassRectangle r = shape as MassRectangle;
                            // The sides are compared only when both are locked, so with one or
                            // none locked the rectangle passes. For example, Size1 = 2 and Size2 =
                            // 2.5, both locked, differ by 0.5 and return false whenever
                            // NumericThreshold is below 0.5.
                            if (r.GetLocked("Size1") && r.GetLocked("Size2"))
                            {
                                if (Math.Abs(r.Size1 - r.Size2) > Settings.NumericThreshold)
                                    return false;
                            }
                            return true;
                        default:
                            return false;
                    }
                case MassShapeType.GeneralTriangle:
                    {
                        MassGeneralTriangle g = shape as MassGeneralTriangle;
                        switch (type)
                        {
                            case MassShapeType.RightTriangle:
                                {

                                    // The foot is compared by absolute value with half the base.
                                    // With Base = 4, a locked Foot of -2 or 2 passes and a Foot of
                                    // 1.5 fails.
                                    if (g.GetLocked("Foot") && g.GetLocked("Base"))
                                    {
                                        if (Math.Abs(Math.Abs(g.Foot) - g.Base / 2) > Settings.NumericThreshold)
                                            return false;
                                    }

                                    // Locked angles are gathered in the order Angle1, Angle2,
                                    // AngleTop, and the number collected decides which test below
                                    // runs.
                                    List<float> angles = new List<float>();
                                    if (g.GetLocked("Angle1"))
                                        angles.Add(g.Angle1);
                                    if (g.GetLocked("Angle2"))
                                        angles.Add(g.Angle2);
                                    if (g.GetLocked("AngleTop"))
                                        angles.Add(g.AngleTop);

                                    // With no locked angle nothing restricts the triangle. A
                                    // single locked angle passes while it is at most Math.PI plus
                                    // the angle threshold.
                                    if (angles.Count == 0)
                                        return true;
                                    else if (angles.Count == 1)
                                    {
                                        if (angles[0] <= Math.PI + Settings.NumericAngleThreshold)
                                            return true;
                                    }
                                    else if (angles.Count == 2)
                                    {
                                        // With two locked angles, the triangle passes when either
                                        // angle, or their sum, lies within the angle threshold of
                                        // Math.PI.
                                        if (Math.Abs(angles[0] - Math.PI) <= Settings.NumericAngleThreshold ||
                                            Math.Abs(angles[1] - Math.PI) <= Settings.NumericAngleThreshold ||
                                            Math.Abs(angles[0] + angles[1] - Math.PI) <= Settings.NumericAngleThreshold)
                                            return true;
                                    }
                                    else if (angles.Count == 3)
                                    {
                                        // With all three locked, only the individual angles are
                                        // tested against Math.PI; their sum is not checked here.
                                        if (Math.Abs(angles[0] - Math.PI) <= Settings.NumericAngleThreshold ||
                                            Math.Abs(angles[1] - Math.PI) <= Settings.NumericAngleThreshold ||
                                            Math.Abs(angles[2] - Math.PI) <= Settings.NumericAngleThreshold)
                                            return true;
                                    }
                                    // Reached when the count-specific test fails, so a triangle
                                    // whose locked angles match none of the cases is refused.
                                    return false;
                                }
                            default:
                                return false;
                        }
                    }
                // A right triangle has no narrower type here, so every target is refused.
                case MassShapeType.RightTriangle:
                    return false;
                case MassShapeType.Parallelogram:
                    {
                        MassParallelogram p = shape as MassParallelogram;
                        switch (type)
                        {
                            case MassShapeType.Rectangle:

                                // Angle and Offset are checked independently. A locked Offset must
                                // be within NumericThreshold of zero, so an Offset of 0.5 returns
                                // false whenever the threshold is below 0.5, even if Angle is
                                // unlocked.
                                if (p.GetLocked("Angle"))
                                {
                                    if (Math.Abs(p.Angle - Math.PI) > Settings.NumericAngleThreshold)
                                        return false;
                                }
                                if (p.GetLocked("Offset"))
                                {
                                    if (Math.Abs(p.Offset) > Settings.NumericThreshold)
                                        return false;
                                }

                                return true;
                            case MassShapeType.Rhombus:
                                {
                                    {
                                        // Base and Side are compared only when Base is locked
                                        // together with Side, or with any two of Altitude, Angle
                                        // and Offset. In every other case the parallelogram
                                        // passes.
                                        if (p.GetLocked("Base"))
                                        {
                                            if ((p.GetLocked("Altitude") && p.GetLocked("Offset")) ||
                                                (p.GetLocked("Angle") && p.GetLocked("Offset")) ||
                                                (p.GetLocked("Altitude") && p.GetLocked("Angle")) ||
                                                p.GetLocked("Side"))
                                            {
                                                // For example, Base = 3 and Side = 3.2 differ by
                                                // 0.2, which refuses the rhombus whenever
                                                // NumericThreshold is below 0.2.
                                                if (Math.Abs(p.Base - p.Side) > Settings.NumericThreshold)
                                                    return false;
                                            }
                                        }

                                        return true;
                                    }
                                }
                            default:
                                return false;
                        }
                    }
                case MassShapeType.Rhombus:
                    switch (type)
                    {
                        case MassShapeType.Rectangle:
                            {
                                MassRhombus r = shape as MassRhombus;
                                // A rhombus passes only if a locked Angle is within
                                // NumericAngleThreshold of Math.PI and, when both diagonals are
                                // locked, they match within NumericThreshold.
                                if (r.GetLocked("Angle"))
                                {
                                    if (Math.Abs(r.Angle - Math.PI) > Settings.NumericAngleThreshold)
                                        return false;
                                }
                                if (r.GetLocked("Diagonal1") && r.GetLocked("Diagonal2"))
                                {
                                    if (Math.Abs(r.Diagonal1 - r.Diagonal2) > Settings.NumericThreshold)
                                        return false;
                                }
                                return true;
                            }
                        default:
                            return false;
                    }
                default:
                    return false;
            }
        }

        /// <summary>
        /// Convert a shape from one type to another one based on the check of internal logic and properties
        /// </summary>
        public static MassShape Generalize(MassShape shape, MassShapeType type)
        {
            return null;
        }

        /// <summary>
        /// Convert a shape from one type to another one based on the check of internal logic and properties
        /// </summary>
        public static MassShape Specialize(MassShape shape, MassShapeType type)
        {
            return null;
        }
    }
}
