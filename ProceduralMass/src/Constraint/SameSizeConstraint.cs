/*
 * Ties one edge of one shape to one edge of another so the optimizer keeps their lengths equal. A
 * constraint is stored as two shape IDs and two edge indices, and loading resolves the IDs against
 * the building's shape list, so the shapes must already be loaded. GetVars names four variables,
 * the Xl and Yl entries of each edge, and GenerateConstraints builds a single quadratic constraint
 * over exactly that list. It weights the first edge's squares by 1 and the second's by -1, so the
 * form is zero when both sums of squares agree. IsSame lets callers detect duplicates whichever
 * edge is listed first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml;
using ProceduralMass.Mass;
using ProceduralMass.UI;
using ProceduralMass.Optimization;

namespace ProceduralMass.Constraint
{
    /// <summary>
    /// [PROCEDURAL] The same-size constraint for two lines of the shape. 
    /// </summary>
    public class SameSizeConstraint : VariableConstraint
    {
        #region [PROCEDURAL] Properties

        /// <summary>
        /// Index into Shape1.GetLines(). Render2D indexes that list directly, so the index must be
        /// in range for the shape's edge list.
        /// </summary>
        public int Line1Index { get; set; }
        /// <summary>
        /// Index into Shape2.GetLines(), with the same range rule as Line1Index.
        /// </summary>
        public int Line2Index { get; set; }

        #endregion

        #region [PROCEDURAL] Save, Load

        /// <summary>
        /// Writes shape IDs rather than shape objects, so LoadInternal can only restore the element
        /// against a building that holds shapes with those IDs.
        /// </summary>
        protected internal override XmlNode Save(XmlDocument xmlDoc)
        {
            XmlNode xmlNode = xmlDoc.CreateElement("SameSizeConstraint");

            Utility.XmlIO.SetAttribute(xmlNode, xmlDoc, "Shape1ID", Shape1.ID);
            Utility.XmlIO.SetAttribute(xmlNode, xmlDoc, "Shape2ID", Shape2.ID);
            Utility.XmlIO.SetAttribute(xmlNode, xmlDoc, "Line1Index", Line1Index);
            Utility.XmlIO.SetAttribute(xmlNode, xmlDoc, "Line2Index", Line2Index);

            return xmlNode;
        }

        protected override void LoadInternal(XmlNode xmlNode, MassBuilding building)
        {
            // Any other element name is rejected with FormatException before any field is set.
            if (xmlNode.Name != "SameSizeConstraint") throw new FormatException();

            // FirstOrDefault leaves the shape null when no shape carries the stored ID. The
            // attribute is parsed again for each shape compared.
            Shape1 = building.Shapes.FirstOrDefault(shape => shape.ID == Utility.XmlIO.GetAttributeInt(xmlNode, "Shape1ID"));
            Shape2 = building.Shapes.FirstOrDefault(shape => shape.ID == Utility.XmlIO.GetAttributeInt(xmlNode, "Shape2ID"));
            Line1Index = Utility.XmlIO.GetAttributeInt(xmlNode, "Line1Index");
            Line2Index = Utility.XmlIO.GetAttributeInt(xmlNode, "Line2Index");
        }

        #endregion

        #region [PROCEDURAL] IsSame

        public override VariableConstraintType ConstraintType
        {
            get { return VariableConstraintType.SameSize; }
        }

        /// <summary>
        /// Two constraints match when they name the same pair of edges, in either order.
        /// </summary>
        public override bool IsSame(VariableConstraint vc)
        {
            if (vc.ConstraintType != VariableConstraintType.SameSize) return false;

            var constraint = vc as SameSizeConstraint;
            if (Shape1 == vc.Shape1 && Shape2 == vc.Shape2 && Line1Index == constraint.Line1Index && Line2Index == constraint.Line2Index)
            {
                return true;
            }
            // Swapped order: (s1, e1, s2, e2) equals (s2, e2, s1, e1).
            if (Shape1 == vc.Shape2 && Shape2 == vc.Shape1 && Line1Index == constraint.Line2Index && Line2Index == constraint.Line1Index)
            {
                return true;
            }
            return false;
        }

        #endregion

        #region [PROCEDURAL] Render

        protected override void Render2D(IGraphics g, float width)
        {
            // Darkens the shape colour to three quarters using integer division, e.g. R 200 gives
            // 150 and R 255 gives 191. The three-argument FromArgb makes the colour opaque.
            Color color1 = Color.FromArgb(Shape1.Color.R * 3 / 4, Shape1.Color.G * 3 / 4, Shape1.Color.B * 3 / 4);
            var line1 = Shape1.GetLines()[Line1Index];
            using (var pen = new Pen(color1, width))
            {
                g.DrawLine(pen, line1.Point1, line1.Point2);
            }

            Color color2 = Color.FromArgb(Shape2.Color.R * 3 / 4, Shape2.Color.G * 3 / 4, Shape2.Color.B * 3 / 4);
            var line2 = Shape2.GetLines()[Line2Index];
            using (var pen = new Pen(color2, width))
            {
                g.DrawLine(pen, line2.Point1, line2.Point2);
            }
        }

        #endregion

        #region [PROCEDURAL] Quadratic

        /// <summary>
        /// Order matters: GenerateConstraints passes this list to QuadraticConstraint as its
        /// variable list, so the four entries must match the four matrix entries filled there.
        /// </summary>
        public override List<string> GetVars()
        {
            var vars = new List<string>();

            AddValueString(vars, "Xl", Shape1, Line1Index);
            AddValueString(vars, "Yl", Shape1, Line1Index);
            AddValueString(vars, "Xl", Shape2, Line2Index);
            AddValueString(vars, "Yl", Shape2, Line2Index);

            return vars;
        }

        public override List<QuadraticConstraint> GenerateConstraints()
        {
            var constraints = new List<QuadraticConstraint>();

            var vars = GetVars();
            var constraint = new QuadraticConstraint(vars.ToArray(), true);

            // Only diagonal entries are set: +1 for the first edge's Xl and Yl and -1 for the
            // second's. This makes the form proportional to Xl1²+Yl1²−Xl2²−Yl2², and no linear
            // terms are added.
            AddMatrixValue(constraint.P, "Xl", Shape1, Line1Index, "Xl", Shape1, Line1Index, 1);
            AddMatrixValue(constraint.P, "Yl", Shape1, Line1Index, "Yl", Shape1, Line1Index, 1);
            AddMatrixValue(constraint.P, "Xl", Shape2, Line2Index, "Xl", Shape2, Line2Index, -1);
            AddMatrixValue(constraint.P, "Yl", Shape2, Line2Index, "Yl", Shape2, Line2Index, -1);
            constraints.Add(constraint);

            return constraints;
        }

        #endregion
    }
}
