/*
 * Ties one element of one shape to one element of another, where an element is a line, a line's
 * start point, a line's midpoint or the shape's centre, and turns that tie into quadratic
 * constraints. Save and LoadInternal round-trip the two shape IDs and both type and index pairs
 * through XML, and IsSame treats a constraint with its ends swapped as equal. GetVars lists the
 * named variables each element depends on, and GenerateConstraints builds every
 * QuadraticConstraint over that same list, filling the matrix P or the vector Q depending on which
 * ends are lines. Render2D draws both elements in darkened shape colours.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProceduralMass.UI;
using ProceduralMass.Mass;
using System.Drawing;
using System.Xml;
using ProceduralMass.Utility;
using ProceduralMass.Optimization;

namespace ProceduralMass.Constraint
{
    /// <summary>
    /// Element1 belongs to Shape1 and Element2 to Shape2; each index picks a line from that shape's
    /// GetLines list, and a point element is that line's Point1.
    /// </summary>
    public class AlignmentConstraint : VariableConstraint
    {
        public ElementType Element1Type { get; set; }
        /// <summary>
        /// For ShapeCenterPoint the index is not used to build variables, yet Render2D still
        /// indexes GetLines with it, so it must stay within the shape's line count.
        /// </summary>
        public int Element1Index { get; set; }
        public ElementType Element2Type { get; set; }
        public int Element2Index { get; set; }
        /// <summary>
        /// Writes one AlignmentConstraint element with the attribute names LoadInternal reads back;
        /// Shape1 and Shape2 must be set, since their IDs are read here.
        /// </summary>
        protected internal override XmlNode Save(XmlDocument xmlDoc)
        {
            XmlNode root = xmlDoc.CreateElement("AlignmentConstraint");
            XmlIO.SetAttribute(root, xmlDoc, "Shape1ID", Shape1.ID);
            XmlIO.SetAttribute(root, xmlDoc, "Shape2ID", Shape2.ID);
            XmlIO.SetAttribute(root, xmlDoc, "Element1Type", this.Element1Type);
            XmlIO.SetAttribute(root, xmlDoc, "Element1Index", Element1Index);
            XmlIO.SetAttribute(root, xmlDoc, "Element2Type", this.Element2Type);
            XmlIO.SetAttribute(root, xmlDoc, "Element2Index", Element2Index);
            return root;
        }
        protected override void LoadInternal(XmlNode xmlNode, MassBuilding building)
        {
            // Any other element name is rejected with a FormatException before anything is
            // assigned.
            if (xmlNode.Name != "AlignmentConstraint")
            {
                throw new System.FormatException();
            }
            // FirstOrDefault leaves the shape null when no shape in the building has the saved ID;
            // the attribute is reread for each shape tested.
            this.Shape1 = building.Shapes.FirstOrDefault(shape => shape.ID == XmlIO.GetAttributeInt(xmlNode, "Shape1ID"));
            this.Shape2 = building.Shapes.FirstOrDefault(shape => shape.ID == XmlIO.GetAttributeInt(xmlNode, "Shape2ID"));
            // Enum.Parse accepts the member name or its number as text and throws on anything
            // else.
            this.Element1Type = (ElementType)Enum.Parse(typeof(ElementType), XmlIO.GetAttribute(xmlNode, "Element1Type"));
            this.Element1Index = XmlIO.GetAttributeInt(xmlNode, "Element1Index");
            this.Element2Type = (ElementType)Enum.Parse(typeof(ElementType), XmlIO.GetAttribute(xmlNode, "Element2Type"));
            this.Element2Index = XmlIO.GetAttributeInt(xmlNode, "Element2Index");
        }
        public override VariableConstraintType ConstraintType
        {
            get { return VariableConstraintType.Alignment; }
        }
        /// <summary>
        /// Equal when both ends match in order, or when they match crosswise, so a constraint from
        /// A to B duplicates one from B to A.
        /// </summary>
        public override bool IsSame(VariableConstraint vc)
        {
            if (vc.ConstraintType != VariableConstraintType.Alignment)
            {
                return false;
            }
            AlignmentConstraint nvc = vc as AlignmentConstraint;
            if (Shape1 == vc.Shape1 && Shape2 == vc.Shape2 &&
                Element1Type == nvc.Element1Type && Element1Index == nvc.Element1Index &&
                Element2Type == nvc.Element2Type && Element2Index == nvc.Element2Index)
            {
                return true;
            }
            if (Shape1 == vc.Shape2 && Shape2 == vc.Shape1 &&
                Element1Type == nvc.Element2Type && Element1Index == nvc.Element2Index &&
                Element2Type == nvc.Element1Type && Element2Index == nvc.Element1Index)
            {
                return true;
            }
            return false;
        }
        protected override void Render2D(IGraphics g, float width)
        {
            Color clr1 = Shape1.Color;
            // Each channel is scaled to three quarters with integer division, so 200 becomes 150
            // and 201 also becomes 150; alpha is full.
            Color color1 = Color.FromArgb(clr1.R * 3 / 4, Shape1.Color.G * 3 / 4, Shape1.Color.B * 3 / 4);
            // The line is fetched for every element type, so Element1Index must be a valid line
            // index even for a shape centre.
            MassLine l1 = Shape1.GetLines()[Element1Index];
            using (Pen p1 = new Pen(color1, width))
            {
                switch (this.Element1Type)
                {
                    case ElementType.Line:
                        g.DrawLine(p1, l1.Point1, l1.Point2);
                        break;
                    case ElementType.Point:
                        RenderHelper.RenderAncherPoint(g, p1, l1.Point1);
                        break;
                    case ElementType.LineCenterPoint:
                        RenderHelper.RenderAncherPoint(g, p1, (l1.Point1 + l1.Point2) / 2f);
                        break;
                    case ElementType.ShapeCenterPoint:
                        // The centre is the plain average of every line's Point1; for a square
                        // with corners (0,0), (4,0), (4,4), (0,4) it is (2,2).
                        MassPoint cp = MassPoint.Zero;
                        List<MassLine> ols = this.Shape1.GetLines();
                        for (int i = 0; i < ols.Count; i++)
                        {
                            cp += ols[i].Point1;
                        }
                        cp /= ols.Count;
                        RenderHelper.RenderAncherPoint(g, p1, cp);
                        break;
                }

            }

            Color clr2 = Shape2.Color;
            Color color2 = Color.FromArgb(clr2.R * 3 / 4, Shape2.Color.G * 3 / 4, Shape2.Color.B * 3 / 4);
            // Same steps as for the first element, applied to Shape2 and Element2.
            MassLine l2 = Shape2.GetLines()[Element2Index];
            using (Pen p2 = new Pen(color2, width))
            {
                switch (this.Element2Type)
                {
                    case ElementType.Line:
                        g.DrawLine(p2, l2.Point1, l2.Point2);
                        break;
                    case ElementType.Point:
                        RenderHelper.RenderAncherPoint(g, p2, l2.Point1);
                        break;
                    case ElementType.LineCenterPoint:
                        RenderHelper.RenderAncherPoint(g, p2, (l2.Point1 + l2.Point2) / 2f);
                        break;
                    case ElementType.ShapeCenterPoint:
                        MassPoint cp = MassPoint.Zero;
                        List<MassLine> ols = this.Shape2.GetLines();
                        for (int i = 0; i < ols.Count; i++)
                        {
                            cp += ols[i].Point1;
                        }
                        cp /= ols.Count;
                        RenderHelper.RenderAncherPoint(g, p2, cp);
                        break;
                }
            }
        }
        /// <summary>
        /// GenerateConstraints passes this list as the variable set of every QuadraticConstraint it
        /// builds.
        /// </summary>
        public override List<string> GetVars()
        {
            List<string> vars = new List<string>();
            switch (this.Element1Type)
            {
                // A line and its midpoint add the same four names for the line's index.
                case ElementType.Line:
                case ElementType.LineCenterPoint:
                    AddValueString(vars, "Xl", Shape1, Element1Index);
                    AddValueString(vars, "Yl", Shape1, Element1Index);
                    AddValueString(vars, "Xv", Shape1, Element1Index);
                    AddValueString(vars, "Yv", Shape1, Element1Index);
                    break;
                case ElementType.Point:
                    // Point indices are passed as -index-1, so point 0 becomes -1 and point 2
                    // becomes -3; these never equal a line index of 0 or more.
                    AddValueString(vars, "Xv", Shape1, -Element1Index - 1);
                    AddValueString(vars, "Yv", Shape1, -Element1Index - 1);
                    break;
                case ElementType.ShapeCenterPoint:
                    // The shape centre uses int.MaxValue as its index and adds six names instead
                    // of four.
                    AddValueString(vars, "Xv", Shape1, int.MaxValue);
                    AddValueString(vars, "Yv", Shape1, int.MaxValue);
                    AddValueString(vars, "Xa", Shape1, int.MaxValue);
                    AddValueString(vars, "Ya", Shape1, int.MaxValue);
                    AddValueString(vars, "Xb", Shape1, int.MaxValue);
                    AddValueString(vars, "Yb", Shape1, int.MaxValue);
                    break;
            }
            // Same cases for the second element on Shape2.
            switch (this.Element2Type)
            {
                case ElementType.Line:
                case ElementType.LineCenterPoint:
                    AddValueString(vars, "Xl", Shape2, Element2Index);
                    AddValueString(vars, "Yl", Shape2, Element2Index);
                    AddValueString(vars, "Xv", Shape2, Element2Index);
                    AddValueString(vars, "Yv", Shape2, Element2Index);
                    break;
                case ElementType.Point:
                    AddValueString(vars, "Xv", Shape2, -Element2Index - 1);
                    AddValueString(vars, "Yv", Shape2, -Element2Index - 1);
                    break;
                case ElementType.ShapeCenterPoint:
                    AddValueString(vars, "Xv", Shape2, int.MaxValue);
                    AddValueString(vars, "Yv", Shape2, int.MaxValue);
                    AddValueString(vars, "Xa", Shape2, int.MaxValue);
                    AddValueString(vars, "Ya", Shape2, int.MaxValue);
                    AddValueString(vars, "Xb", Shape2, int.MaxValue);
                    AddValueString(vars, "Yb", Shape2, int.MaxValue);
                    break;
            }
            return vars;
        }
        /// <summary>
        /// Picks one of four cases by which ends are lines; two constraints come back when both or
        /// neither end is a line, one otherwise.
        /// </summary>
        public override List<QuadraticConstraint> GenerateConstraints()
        {
            List<QuadraticConstraint> consts = new List<QuadraticConstraint>();
            List<string> vars = GetVars();
            if (this.Element1Type == ElementType.Line && this.Element2Type == ElementType.Line)
            {
                // Variation is defined on line
                QuadraticConstraint qcXX = new QuadraticConstraint(vars.ToArray(), true);
                // These two entries form Xl1·Yl2 − Xl2·Yl1, a 2D cross product of the two lines'
                // (Xl, Yl) pairs, which is zero when those pairs point the same or opposite way.
                AddMatrixValue(qcXX.P, "Xl", this.Shape1, Element1Index, "Yl", this.Shape2, Element2Index, 1);
                AddMatrixValue(qcXX.P, "Xl", this.Shape2, Element2Index, "Yl", this.Shape1, Element1Index, -1);
                consts.Add(qcXX);
                QuadraticConstraint qcYY = new QuadraticConstraint(vars.ToArray(), true);
                AddMatrixValue(qcYY.P, "Xl", this.Shape1, Element1Index, "Yv", this.Shape2, Element2Index, 1);
                AddMatrixValue(qcYY.P, "Xl", this.Shape1, Element1Index, "Yv", this.Shape1, Element1Index, -1);
                AddMatrixValue(qcYY.P, "Yl", this.Shape1, Element1Index, "Xv", this.Shape2, Element2Index, -1);
                AddMatrixValue(qcYY.P, "Yl", this.Shape1, Element1Index, "Xv", this.Shape1, Element1Index, 1);
                consts.Add(qcYY);
            }
            else if (this.Element1Type == ElementType.Line)
            {
                // Only element 1 is a line: same cross-product form as qcYY, with element 2's X
                // and Y taken from GetPointVar for its type.
                QuadraticConstraint qcXY2 = new QuadraticConstraint(vars.ToArray(), true);
                AddMatrixValue(qcXY2.P, "Xl", this.Shape1, Element1Index, "Y", this.Shape2, Element2Type, Element2Index, 1);
                AddMatrixValue(qcXY2.P, "Xl", this.Shape1, Element1Index, "Yv", this.Shape1, Element1Index, -1);
                AddMatrixValue(qcXY2.P, "Yl", this.Shape1, Element1Index, "X", this.Shape2, Element2Type, Element2Index, -1);
                AddMatrixValue(qcXY2.P, "Yl", this.Shape1, Element1Index, "Xv", this.Shape1, Element1Index, 1);
                consts.Add(qcXY2);
            }
            else if (this.Element2Type == ElementType.Line)
            {
                // Mirror of the previous case with the roles swapped, so Shape2's line supplies
                // Xl, Yl, Xv and Yv and element 1 supplies the point.
                QuadraticConstraint qcXY3 = new QuadraticConstraint(vars.ToArray(), true);
                AddMatrixValue(qcXY3.P, "Xl", this.Shape2, Element2Index, "Y", this.Shape1, Element1Type, Element1Index, 1);
                AddMatrixValue(qcXY3.P, "Xl", this.Shape2, Element2Index, "Yv", this.Shape2, Element2Index, -1);
                AddMatrixValue(qcXY3.P, "Yl", this.Shape2, Element2Index, "X", this.Shape1, Element1Type, Element1Index, -1);
                AddMatrixValue(qcXY3.P, "Yl", this.Shape2, Element2Index, "Xv", this.Shape2, Element2Index, 1);
                consts.Add(qcXY3);
            }
            else
            {
                // Neither end is a line: two linear constraints, X1 − X2 and Y1 − Y2, built in Q
                // from each point's weighted variables; P is left untouched.
                QuadraticConstraint qcX = new QuadraticConstraint(vars.ToArray(), true);
                var x1 = GetPointVar("X", this.Shape1, this.Element1Type, Element1Index, out double[] val1);
                for (int i = 0; i < x1.Length; i++)
                {
                    qcX.Q[x1[i]] = val1[i];
                }
                var x2 = GetPointVar("X", this.Shape2, this.Element2Type, Element2Index, out double[] val2);
                for (int i = 0; i < x2.Length; i++)
                {
                    // Negated so the second point's terms subtract from the first's.
                    qcX.Q[x2[i]] = -val2[i];
                }
                consts.Add(qcX);

                QuadraticConstraint qcY = new QuadraticConstraint(vars.ToArray(), true);
                var y1 = GetPointVar("Y", this.Shape1, this.Element1Type, Element1Index, out double[] val3);
                for (int i = 0; i < y1.Length; i++)
                {
                    qcY.Q[y1[i]] = val3[i];
                }
                var y2 = GetPointVar("Y", this.Shape2, this.Element2Type, Element2Index, out double[] val4);
                for (int i = 0; i < y2.Length; i++)
                {
                    qcY.Q[y2[i]] = -val4[i];
                }
                consts.Add(qcY);
            }
            return consts;
        }
        /// <summary>
        /// Second operand may be a point of any element type: GetVar gives integer-weighted names
        /// for str1 on line idx1, GetPointVar gives real-weighted names for the point, and each
        /// product of the two, times value, is accumulated into P.
        /// </summary>
        protected void AddMatrixValue(PSymmMatrix p, string str1, MassShape shape1, int idx1, string str2, MassShape shape2, ElementType type2, int idx2, double value)
        {
            int[] vals;
            string[] d1 = GetVar(str1, shape1, idx1, out vals);
            double[] vals2;
            string[] d2 = GetPointVar(str2, shape2, type2, idx2, out vals2);
            for (int i = 0; i < d1.Length; i++)
            {
                for (int j = 0; j < d2.Length; j++)
                {
                    if (d1[i] != d2[j])
                    {
                        p[d1[i], d2[j]] = p[d1[i], d2[j]] + value * vals[i] * vals2[j];
                    }
                    else
                    {
                        // A pair naming the same variable lands on the diagonal and is added with
                        // double weight.
                        p[d1[i], d2[j]] = p[d1[i], d2[j]] + value * vals[i] * vals2[j] * 2;
                    }
                }
            }
        }
    }
}
