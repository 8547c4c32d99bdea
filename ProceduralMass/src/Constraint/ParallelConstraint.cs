/*
 * Keeps one edge of one shape parallel to one edge of another shape. Each edge is given by a shape
 * and an index into that shape's GetLines() list. The shapes and indices go to and from XML by
 * shape ID. GetVars names four solver variables, and GenerateConstraints turns them into a single
 * quadratic constraint. Render2D draws both edges in darkened shape colours, and IsSame counts the
 * same edge pair in swapped order as the same constraint.
 */
using ProceduralMass.Mass;
using ProceduralMass.Optimization;
using ProceduralMass.Utility;
using ProceduralMass.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Drawing;

namespace ProceduralMass.Constraint
{
    /// <summary>
    /// Represents a parallel constraint.
    /// </summary>
    public class ParallelConstraint : VariableConstraint
    {
        public int Line1Index { get; set; }

        public int Line2Index { get; set; }

        /// <summary>
        /// Writes the attribute names that LoadInternal reads back, so the two methods must be
        /// changed together.
        /// </summary>
        protected internal override XmlNode Save(XmlDocument xmlDoc)
        {
            var xmlNode = xmlDoc.CreateElement("ParallelConstraint");
            XmlIO.SetAttribute(xmlNode, xmlDoc, "Shape1ID", Shape1.ID);
            XmlIO.SetAttribute(xmlNode, xmlDoc, "Shape2ID", Shape2.ID);
            XmlIO.SetAttribute(xmlNode, xmlDoc, "Line1Index", Line1Index);
            XmlIO.SetAttribute(xmlNode, xmlDoc, "Line2Index", Line2Index);
            return xmlNode;
        }

        protected override void LoadInternal(System.Xml.XmlNode xmlNode, MassBuilding building)
        {
            if (xmlNode.Name != "ParallelConstraint")
            {
                throw new FormatException();
            }
            // Shapes are looked up by ID in the building. An ID with no match leaves the field at
            // the default from FirstOrDefault.
            Shape1 = building.Shapes.FirstOrDefault((shape) => shape.ID == XmlIO.GetAttributeInt(xmlNode, "Shape1ID"));
            Shape2 = building.Shapes.FirstOrDefault((shape) => shape.ID == XmlIO.GetAttributeInt(xmlNode, "Shape2ID"));
            Line1Index = XmlIO.GetAttributeInt(xmlNode, "Line1Index");
            Line2Index = XmlIO.GetAttributeInt(xmlNode, "Line2Index");
        }

        public override VariableConstraintType ConstraintType
        {
            get { return VariableConstraintType.Parallel; }
        }

        public override bool IsSame(VariableConstraint vc)
        {
            if (vc.ConstraintType != this.ConstraintType)
            {
                return false;
            }
            var c = vc as ParallelConstraint;
            if (Shape1 == vc.Shape1 && Shape2 == vc.Shape2
                && Line1Index == c.Line1Index && Line2Index == c.Line2Index)
            {
                return true;
            }
            if (Shape1 == vc.Shape2 && Shape2 == vc.Shape1
                && Line1Index == c.Line2Index && Line2Index == c.Line1Index)
            {
                return true;
            }
            return false;
        }

        protected override void Render2D(IGraphics g, float width)
        {
            // Each edge is drawn in its shape's colour scaled to three quarters with integer
            // division; for example, R 200 becomes 150. The stored line indices are used directly
            // to index GetLines().
            Color color = Color.FromArgb(Shape1.Color.R * 3 / 4, Shape1.Color.G * 3 / 4, Shape1.Color.B * 3 / 4);

            var line = Shape1.GetLines()[Line1Index];
            using (Pen p = new Pen(color, width))
            {
                g.DrawLine(p, line.Point1, line.Point2);
            }

            color = Color.FromArgb(Shape2.Color.R * 3 / 4, Shape2.Color.G * 3 / 4, Shape2.Color.B * 3 / 4);

            line = Shape2.GetLines()[Line2Index];
            using (Pen p = new Pen(color, width))
            {
                g.DrawLine(p, line.Point1, line.Point2);
            }
        }

        /// <summary>
        /// Lists the variables named Xl and Yl for the first edge, then for the second.
        /// GenerateConstraints passes this order as the quadratic constraint's variable array.
        /// </summary>
        public override List<string> GetVars()
        {
            var varList = new List<string>();
            AddValueString(varList, "Xl", Shape1, Line1Index);
            AddValueString(varList, "Yl", Shape1, Line1Index);
            AddValueString(varList, "Xl", Shape2, Line2Index);
            AddValueString(varList, "Yl", Shape2, Line2Index);
            return varList;
        }

        public override List<QuadraticConstraint> GenerateConstraints()
        {
            var result = new List<QuadraticConstraint>();
            var varArr = GetVars();
            var qc = new QuadraticConstraint(varArr.ToArray(), true);
            AddMatrixValue(qc.P, "Xl", Shape1, Line1Index, "Yl", Shape2, Line2Index, 1);
            AddMatrixValue(qc.P, "Xl",Shape2,Line2Index,"Yl", Shape1, Line1Index, -1);

            result.Add(qc);
            return result;
        }

        
    }
}
