/*
 * Builds an optimization constraint that keeps one vertex of Shape2 on the side of an edge of
 * Shape1 where it currently lies. Save and LoadInternal round-trip the two shape IDs and the two
 * indices through XML. GetVars lists the six variables involved, and GenerateConstraints reads
 * their current values to choose a side before emitting one quadratic constraint over those
 * variables. Render2D draws the chosen edge and vertex in darkened shape colours.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

using ProceduralMass.Mass;
using ProceduralMass.Optimization;
using ProceduralMass.UI;
using ProceduralMass.Utility;

namespace ProceduralMass.Constraint
{
    public class KeepSideConstraint : VariableConstraint
    {
        /// <summary>
        /// Line1Index picks an edge of Shape1 from its GetLines list; Point2Index picks an edge of
        /// Shape2 whose first point is the constrained vertex.
        /// </summary>
        public int Line1Index { get; set; }
        public int Point2Index { get; set; }

        protected internal override XmlNode Save(XmlDocument xmlDoc)
        {
            // The element and attribute names written here must match the ones LoadInternal checks
            // and reads.
            XmlNode xmlNode = xmlDoc.CreateElement("KeepSideConstraint");
            XmlIO.SetAttribute(xmlNode, xmlDoc, "Shape1ID", Shape1.ID);
            XmlIO.SetAttribute(xmlNode, xmlDoc, "Shape2ID", Shape2.ID);
            XmlIO.SetAttribute(xmlNode, xmlDoc, "Line1Index", Line1Index);
            XmlIO.SetAttribute(xmlNode, xmlDoc, "Point2Index", Point2Index);

            return xmlNode;
        }
        protected override void LoadInternal(XmlNode xmlNode, MassBuilding building)
        {
            if (xmlNode.Name != "KeepSideConstraint")
                throw new FormatException();

            // FirstOrDefault leaves Shape1 or Shape2 null when no shape in the building has the
            // stored ID.
            Shape1 = building.Shapes.FirstOrDefault(shape => shape.ID == XmlIO.GetAttributeInt(xmlNode, "Shape1ID"));
            Shape2 = building.Shapes.FirstOrDefault(shape => shape.ID == XmlIO.GetAttributeInt(xmlNode, "Shape2ID"));
            Line1Index = XmlIO.GetAttributeInt(xmlNode, "Line1Index");
            Point2Index = XmlIO.GetAttributeInt(xmlNode, "Point2Index");
        }

        public override VariableConstraintType ConstraintType
        {
            get
            {
                return VariableConstraintType.KeepSide;
            }
        }

        public override bool IsSame(VariableConstraint vc)
        {
            if (vc.ConstraintType != VariableConstraintType.KeepSide)
                return false;

            // The ConstraintType check above ensures this cast succeeds, so kc is not null here.
            KeepSideConstraint kc = vc as KeepSideConstraint;
            if (Shape1 == vc.Shape1 &&
                Shape2 == vc.Shape2 &&
                Line1Index == kc.Line1Index &&
                Point2Index == kc.Point2Index)
                return true;
            return false;
        }

        protected override void Render2D(IGraphics g, float width)
        {
            // Each channel is scaled to three quarters to darken the marker, so 200 becomes 150;
            // this FromArgb overload makes the colour fully opaque.
            Color color1 = Color.FromArgb(Shape1.Color.R * 3 / 4, Shape1.Color.G * 3 / 4, Shape1.Color.B * 3 / 4);
            MassLine ml1 = Shape1.GetLines()[Line1Index];
            using (Pen pen1 = new Pen(color1, width))
            {
                g.DrawLine(pen1, ml1.Point1, ml1.Point2);
            }

            Color color2 = Color.FromArgb(Shape2.Color.R * 3 / 4, Shape2.Color.G * 3 / 4, Shape2.Color.B * 3 / 4);
            MassPoint mp2 = Shape2.GetLines()[Point2Index].Point1;
            using (Pen pen2 = new Pen(color2, width))
            {
                RenderHelper.RenderAncherPoint(g, pen2, mp2);
            }
        }

        public override List<string> GetVars()
        {
            List<string> vars = new List<string>();
            AddValueString(vars, "Xv", Shape1, Line1Index);
            AddValueString(vars, "Yv", Shape1, Line1Index);
            AddValueString(vars, "Xl", Shape1, Line1Index);
            AddValueString(vars, "Yl", Shape1, Line1Index);
            // Point variables use the negative index -Point2Index - 1, so Point2Index 0 maps to -1
            // and cannot collide with a line index of zero or more.
            AddValueString(vars, "Xv", Shape2, -Point2Index - 1);
            AddValueString(vars, "Yv", Shape2, -Point2Index - 1);
            return vars;
        }
        public override List<QuadraticConstraint> GenerateConstraints()
        {
            List<QuadraticConstraint> qcs = new List<QuadraticConstraint>();
            // Takes the 2D cross product of the edge direction (Xl, Yl) with the vector from the
            // edge start (Xv, Yv) to the point. The sign is -1 when the product is positive and 1
            // otherwise, so sign times the product is never positive for the current layout.
            // Direction (1,0), start (0,0) and point (0,2) give 2, so the sign is -1.
            int sign = (GetValue("Xl", Shape1, Line1Index) * (GetValue("Yv", Shape2, -Point2Index - 1) - GetValue("Yv", Shape1, Line1Index))
                - GetValue("Yl", Shape1, Line1Index) * (GetValue("Xv", Shape2, -Point2Index - 1) - GetValue("Xv", Shape1, Line1Index))) > 0 ? -1 : 1;

            List<string> vars = GetVars();
            QuadraticConstraint qc = new QuadraticConstraint(vars.ToArray(), false);
            // Together, the four bilinear entries expand sign * (Xl*(Yp - Yv) - Yl*(Xp - Xv)),
            // where p is the constrained point, which fixes the side found above.
            AddMatrixValue(qc.P, "Xl", Shape1, Line1Index, "Yv", Shape2, -Point2Index - 1, sign);
            AddMatrixValue(qc.P, "Xl", Shape1, Line1Index, "Yv", Shape1, Line1Index, -sign);
            AddMatrixValue(qc.P, "Yl", Shape1, Line1Index, "Xv", Shape2, -Point2Index - 1, -sign);
            AddMatrixValue(qc.P, "Yl", Shape1, Line1Index, "Xv", Shape1, Line1Index, sign);
            qcs.Add(qc);
            return qcs;
        }
    }
}
