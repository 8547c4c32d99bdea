using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using ProceduralMass.Common;
using ProceduralMass.Mass;

namespace ProceduralMass.Constraint
{
    /// <summary>
    /// The variable constraints set on a building, and the search for new ones that two or three
    /// of its shapes already satisfy. Element indices follow the constraints' own reading: a line
    /// is GetLines()[i], point i is the start of that line.
    /// </summary>
    public class ConstraintCollection
    {
        public List<VariableConstraint> VariableConstraints { get; protected set; }

        public ConstraintCollection()
        {
            VariableConstraints = new List<VariableConstraint>();
        }

        /// <summary>
        /// The Parallel, Orthogonal, SameSize, KeepSide and Alignment constraints that hold between
        /// the two shapes as they are now and are not already in the collection. KeepSide pairs a
        /// line of shape1 with a point of shape2 that is off that line.
        /// </summary>
        public List<VariableConstraint> FindNewVariableConstraint(MassShape shape1, MassShape shape2)
        {
            List<VariableConstraint> candidates = new List<VariableConstraint>();
            List<MassLine> lines1 = shape1.GetLines();
            List<MassLine> lines2 = shape2.GetLines();
            for (int i = 0; i < lines1.Count; i++)
            {
                for (int j = 0; j < lines2.Count; j++)
                {
                    if (MassLine.IsSameDirection(lines1[i], lines2[j]))
                    {
                        AddCandidate(candidates, new ParallelConstraint() { Shape1 = shape1, Shape2 = shape2, Line1Index = i, Line2Index = j });
                    }
                    if (MassLine.IsOrthogonalDirection(lines1[i], lines2[j]))
                    {
                        AddCandidate(candidates, new OrthogonalConstraint() { Shape1 = shape1, Shape2 = shape2, Line1Index = i, Line2Index = j });
                    }
                    if (Math.Abs(lines1[i].Length - lines2[j].Length) <= Settings.NumericThreshold)
                    {
                        AddCandidate(candidates, new SameSizeConstraint() { Shape1 = shape1, Shape2 = shape2, Line1Index = i, Line2Index = j });
                    }
                    if (!MassLine.IsAlignment(lines1[i], lines2[j].Point1))
                    {
                        AddCandidate(candidates, new KeepSideConstraint() { Shape1 = shape1, Shape2 = shape2, Line1Index = i, Point2Index = j });
                    }
                }
            }

            // Alignment: two lines on one straight line, a point on a line, or two points at the
            // same place.
            foreach (ElementType type1 in Enum.GetValues(typeof(ElementType)))
            {
                foreach (ElementType type2 in Enum.GetValues(typeof(ElementType)))
                {
                    for (int i = 0; i < ElementCount(shape1, type1); i++)
                    {
                        for (int j = 0; j < ElementCount(shape2, type2); j++)
                        {
                            bool aligned;
                            if (type1 == ElementType.Line && type2 == ElementType.Line)
                                aligned = MassLine.IsAlignment(lines1[i], lines2[j]);
                            else if (type1 == ElementType.Line)
                                aligned = MassLine.IsAlignment(lines1[i], GetPoint(shape2, type2, j));
                            else if (type2 == ElementType.Line)
                                aligned = MassLine.IsAlignment(lines2[j], GetPoint(shape1, type1, i));
                            else
                                aligned = MassPoint.IsSame(GetPoint(shape1, type1, i), GetPoint(shape2, type2, j));
                            if (aligned)
                            {
                                AddCandidate(candidates, new AlignmentConstraint()
                                {
                                    Shape1 = shape1,
                                    Shape2 = shape2,
                                    Element1Type = type1,
                                    Element1Index = i,
                                    Element2Type = type2,
                                    Element2Index = j,
                                });
                            }
                        }
                    }
                }
            }
            return candidates;
        }

        /// <summary>
        /// The Symmetry constraints whose mirror axis is a line of axisShape, or for a four-sided
        /// axisShape the midline parallel to its line 0 or 1, and under which an element of shape1
        /// now mirrors the element of the same kind of shape2.
        /// </summary>
        public List<VariableConstraint> FindNewVariableConstraint(MassShape shape1, MassShape shape2, MassShape axisShape)
        {
            List<VariableConstraint> candidates = new List<VariableConstraint>();
            List<MassLine> lines0 = axisShape.GetLines();
            List<Tuple<int, bool, MassLine>> axes = new List<Tuple<int, bool, MassLine>>();
            for (int k = 0; k < lines0.Count; k++)
            {
                axes.Add(Tuple.Create(k, false, lines0[k]));
            }
            if (lines0.Count == 4)
            {
                // The same midline SymmetryConstraint draws: between line k and line k + 2, whose
                // ends are crossed because the opposite side runs the other way.
                for (int k = 0; k < 2; k++)
                {
                    MassLine line = lines0[k], line0 = lines0[k + 2];
                    axes.Add(Tuple.Create(k, true, new MassLine((line.Point1 + line0.Point2) / 2f, (line.Point2 + line0.Point1) / 2f)));
                }
            }
            foreach (ElementType type in new ElementType[] { ElementType.Point, ElementType.LineCenterPoint, ElementType.ShapeCenterPoint })
            {
                for (int i = 0; i < ElementCount(shape1, type); i++)
                {
                    for (int j = 0; j < ElementCount(shape2, type); j++)
                    {
                        foreach (var axis in axes)
                        {
                            if (MassPoint.IsSame(Reflect(GetPoint(shape1, type, i), axis.Item3), GetPoint(shape2, type, j)))
                            {
                                AddCandidate(candidates, new SymmetryConstraint()
                                {
                                    Shape1 = shape1,
                                    Shape2 = shape2,
                                    Element12Type = type,
                                    Element1Index = i,
                                    Element2Index = j,
                                    Shape0 = axisShape,
                                    Line0Index = axis.Item1,
                                    MoveLine0ToCenter = axis.Item2,
                                });
                            }
                        }
                    }
                }
            }
            return candidates;
        }

        private void AddCandidate(List<VariableConstraint> candidates, VariableConstraint constraint)
        {
            if (!VariableConstraints.Any(vc => constraint.IsSame(vc)))
            {
                candidates.Add(constraint);
            }
        }

        /// <summary>
        /// A shape has one line, point and line centre per line. It has one shape centre when
        /// VariableConstraint can name it (four-sided shapes and the equilateral triangle).
        /// </summary>
        private static int ElementCount(MassShape shape, ElementType type)
        {
            if (type != ElementType.ShapeCenterPoint)
            {
                return shape.GetLines().Count;
            }
            switch (shape.ShapeType)
            {
                case MassShapeType.Rectangle:
                case MassShapeType.Parallelogram:
                case MassShapeType.Rhombus:
                case MassShapeType.Square:
                case MassShapeType.EquilateralTriangle:
                    return 1;
                default:
                    return 0;
            }
        }

        private static MassPoint GetPoint(MassShape shape, ElementType type, int index)
        {
            List<MassLine> lines = shape.GetLines();
            switch (type)
            {
                case ElementType.Point:
                    return lines[index].Point1;
                case ElementType.LineCenterPoint:
                    return (lines[index].Point1 + lines[index].Point2) / 2f;
                default:
                    // The shape centre is the mean of the corners.
                    MassPoint center = MassPoint.Zero;
                    foreach (MassLine line in lines)
                    {
                        center += line.Point1;
                    }
                    return center / lines.Count;
            }
        }

        /// <summary>
        /// The mirror image of the point across the infinite line.
        /// </summary>
        private static MassPoint Reflect(MassPoint point, MassLine axis)
        {
            MassVector dir = axis.Point2 - axis.Point1;
            MassVector offset = point - axis.Point1;
            MassVector along = dir * ((offset * dir) / (dir * dir));
            return axis.Point1 + (along * 2f - offset);
        }

        /// <summary>
        /// One ConstraintCollection element holding each constraint's own element.
        /// </summary>
        public XmlNode Save(XmlDocument xmlDoc)
        {
            XmlNode xmlNode = xmlDoc.CreateElement("ConstraintCollection");
            foreach (VariableConstraint constraint in VariableConstraints)
            {
                xmlNode.AppendChild(constraint.Save(xmlDoc));
            }
            return xmlNode;
        }

        /// <summary>
        /// Constraints whose shapes are not in the building load as null and are left out.
        /// </summary>
        public static ConstraintCollection Load(XmlNode xmlNode, MassBuilding building)
        {
            if (xmlNode.Name != "ConstraintCollection")
            {
                throw new FormatException();
            }
            ConstraintCollection collection = new ConstraintCollection();
            foreach (XmlNode node in xmlNode.ChildNodes)
            {
                VariableConstraint constraint = VariableConstraint.Load(node, building);
                if (constraint != null)
                {
                    collection.VariableConstraints.Add(constraint);
                }
            }
            return collection;
        }
    }
}
