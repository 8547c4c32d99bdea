/*
 * Constrains a chosen line of one shape against a chosen line of another so that the dot product
 * of their Xl and Yl variables is zero, as a single quadratic constraint. The shape IDs and line
 * indices go to and from XML, IsSame accepts the pair in either order, GetVars lists only the Xl
 * and Yl variables of both lines, and GenerateConstraints fills P with their products. Render2D
 * draws both lines in darkened shape colours.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProceduralMass.Mass;
using ProceduralMass.UI;
using System.Drawing;
using System.Xml;
using ProceduralMass.Optimization;
using ProceduralMass.Utility;

namespace ProceduralMass.Constraint
{
    /// <summary>
    /// Line1Index and Line2Index index into Shape1.GetLines() and Shape2.GetLines() respectively.
    /// </summary>
    public class OrthogonalConstraint : VariableConstraint
    {
        public int Line1Index { get; set; }
        public int Line2Index { get; set; }
        protected internal override XmlNode Save(XmlDocument xmlDoc)
        {
            XmlNode root = xmlDoc.CreateElement("OrthogonalConstraint");
            XmlIO.SetAttribute(root, xmlDoc, "Shape1ID", Shape1.ID);
            XmlIO.SetAttribute(root, xmlDoc, "Shape2ID", Shape2.ID);
            XmlIO.SetAttribute(root, xmlDoc, "Line1Index", Line1Index);
            XmlIO.SetAttribute(root, xmlDoc, "Line2Index", Line2Index);
            return root;
        }
        protected override void LoadInternal(XmlNode xmlNode, MassBuilding building)
        {
            // A node with any other name is rejected with a FormatException.
            if (xmlNode.Name != "OrthogonalConstraint")
            {
                throw new System.FormatException();
            }
            // The shape stays null if no shape has the saved ID; a later Save or Render2D would
            // then throw a NullReferenceException.
            this.Shape1 = building.Shapes.FirstOrDefault(shape => shape.ID == XmlIO.GetAttributeInt(xmlNode, "Shape1ID"));
            this.Shape2 = building.Shapes.FirstOrDefault(shape => shape.ID == XmlIO.GetAttributeInt(xmlNode, "Shape2ID"));
            this.Line1Index = XmlIO.GetAttributeInt(xmlNode, "Line1Index");
            this.Line2Index = XmlIO.GetAttributeInt(xmlNode, "Line2Index");
        }
        public override VariableConstraintType ConstraintType
        {
            get { return VariableConstraintType.Orthogonal; }
        }
        /// <summary>
        /// Swapping both the shapes and the line indices gives an equal constraint.
        /// </summary>
        public override bool IsSame(VariableConstraint vc)
        {
            if (vc.ConstraintType != VariableConstraintType.Orthogonal)
            {
                return false;
            }
            OrthogonalConstraint nvc = vc as OrthogonalConstraint;
            if (Shape1 == vc.Shape1 && Shape2 == vc.Shape2 && Line1Index == nvc.Line1Index && Line2Index == nvc.Line2Index)
            {
                return true;
            }
            if (Shape1 == vc.Shape2 && Shape2 == vc.Shape1 && Line1Index == nvc.Line2Index && Line2Index == nvc.Line1Index)
            {
                return true;
            }
            return false;
        }
        protected override void Render2D(IGraphics g, float width)
        {
            Color clr1 = Shape1.Color;
            // Channels are scaled to three quarters with integer division, e.g. 100 becomes 75.
            Color color1 = Color.FromArgb(clr1.R * 3 / 4, Shape1.Color.G * 3 / 4, Shape1.Color.B * 3 / 4);
            MassLine l1 = Shape1.GetLines()[Line1Index];
            using (Pen p1 = new Pen(color1, width))
            {
                g.DrawLine(p1, l1.Point1, l1.Point2);
            }

            Color clr2 = Shape2.Color;
            Color color2 = Color.FromArgb(clr2.R * 3 / 4, Shape2.Color.G * 3 / 4, Shape2.Color.B * 3 / 4);
            MassLine l2 = Shape2.GetLines()[Line2Index];
            using (Pen p2 = new Pen(color2, width))
            {
                g.DrawLine(p2, l2.Point1, l2.Point2);
            }
        }
        /// <summary>
        /// Only Xl and Yl are listed for each line, since GenerateConstraints uses nothing else.
        /// </summary>
        public override List<string> GetVars()
        {
            List<string> vars = new List<string>();
            AddValueString(vars, "Xl", Shape1, Line1Index);
            AddValueString(vars, "Yl", Shape1, Line1Index);
            AddValueString(vars, "Xl", Shape2, Line2Index);
            AddValueString(vars, "Yl", Shape2, Line2Index);
            return vars;
        }
        public override List<QuadraticConstraint> GenerateConstraints()
        {
            List<QuadraticConstraint> consts = new List<QuadraticConstraint>();
            List<string> vars = GetVars();
            QuadraticConstraint qc = new QuadraticConstraint(vars.ToArray(), true);
            // Together these build Xl1·Xl2 + Yl1·Yl2, the dot product of the two lines' (Xl, Yl)
            // pairs.
            AddMatrixValue(qc.P, "Xl", this.Shape1, Line1Index, "Xl", this.Shape2, Line2Index, 1);
            AddMatrixValue(qc.P, "Yl", this.Shape1, Line1Index, "Yl", this.Shape2, Line2Index, 1);
            consts.Add(qc);
            return consts;
        }
    }
}
