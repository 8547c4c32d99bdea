/*
 * Ties a point or line on one shape to a matching element on a second shape so that they mirror
 * each other across an axis. The axis is a side of a third shape, or the midline between that side
 * and its opposite side. The constraint is saved to and restored from XML by shape IDs, drawn as
 * two darkened elements and a dashed axis, and turned into quadratic constraints for the
 * optimizer. GetVars lists the variables that GenerateConstraints passes to every
 * QuadraticConstraint it builds, before AddMatrixValue fills each matrix. Each form is zero when
 * both mirrored points are the same distance from one axis point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using ProceduralMass.Optimization;
using ProceduralMass.Mass;
using ProceduralMass.Utility;
using System.Drawing;
using ProceduralMass.UI;

namespace ProceduralMass.Constraint
{
    /// <summary>
    /// A symmetry link between element Element1Index of Shape1 and element Element2Index of Shape2,
    /// reflected across line Line0Index of Shape0.
    /// </summary>
    public class SymmetryConstraint : VariableConstraint
    {
        /// <summary>
        /// A single element type serves both shapes, so both sides always resolve to the same kind
        /// of point, line, line centre or shape centre.
        /// </summary>
        public ElementType Element12Type {get; set;}
        /// <summary>
        /// Render2D uses this as an index into Shape1.GetLines() for every element type, so it must
        /// be a valid line index even when the type is ShapeCenterPoint.
        /// </summary>
        public int Element1Index { get; set; }
        public int Element2Index { get; set; }

        /// <summary>
        /// Shape that supplies the mirror axis. LoadInternal clears Shape1 and Shape2 when this one
        /// cannot be found.
        /// </summary>
        public MassShape Shape0 { get; set; }
        /// <summary>
        /// Which side of Shape0 is the axis. In the midline mode the opposite side is (Line0Index +
        /// 2) % 4.
        /// </summary>
        public int Line0Index { get; set; }
        /// <summary>
        /// When set, the axis runs between the midpoints joining side Line0Index to its opposite
        /// side. Rendering and constraint generation then address vertices 0 to 3 directly, so
        /// Shape0 is treated as four-sided.
        /// </summary>
        public bool MoveLine0ToCenter { get; set; }

        /// <summary>
        /// The variable key of the second end of line Line0Index, vertex Line0Index + 1, which
        /// wraps to vertex 0 after the last line.
        /// </summary>
        private int Line0EndVertexKey
        {
            // With four lines, Line0Index 1 gives -(2 % 4) - 1 = -3 (vertex 2), and Line0Index 3
            // gives -(4 % 4) - 1 = -1 (vertex 0).
            get { return -((Line0Index + 1) % Shape0.GetLines().Count) - 1; }
        }

        /// <summary>
        /// Shapes are written by ID rather than by reference. The attribute names must stay in step
        /// with those that LoadInternal reads back.
        /// </summary>
        protected internal override XmlNode Save(XmlDocument xmlDoc)
        {
            XmlNode node1 = xmlDoc.CreateElement("SymmetryConstraint");
            XmlIO.SetAttribute(node1, xmlDoc, "Shape1ID", Shape1.ID);
            XmlIO.SetAttribute(node1, xmlDoc, "Shape2ID", Shape2.ID);
            XmlIO.SetAttribute(node1, xmlDoc, "Element12Type", Element12Type);
            XmlIO.SetAttribute(node1, xmlDoc, "Element1Index", Element1Index);
            XmlIO.SetAttribute(node1, xmlDoc, "Element2Index", Element2Index);
            XmlIO.SetAttribute(node1, xmlDoc, "Shape0ID", Shape0.ID);
            XmlIO.SetAttribute(node1, xmlDoc, "Line0Index", Line0Index);
            XmlIO.SetAttribute(node1, xmlDoc, "MoveLine0ToCenter", MoveLine0ToCenter);
            return node1;
        }

        protected override void LoadInternal(XmlNode xmlNode, MassBuilding building)
        {
            // Rejects any node that was not written by Save for this constraint type.
            if (xmlNode.Name != "SymmetryConstraint")
                throw new System.FormatException();
            // FirstOrDefault yields null when no shape in the building has the stored ID.
            Shape1 = building.Shapes.FirstOrDefault((shape) => shape.ID == XmlIO.GetAttributeInt(xmlNode, "Shape1ID"));
            Shape2 = building.Shapes.FirstOrDefault((shape) => shape.ID == XmlIO.GetAttributeInt(xmlNode, "Shape2ID"));
            // Enum.Parse throws if the stored text does not match a member of ElementType.
            Element12Type = (ElementType)Enum.Parse(typeof(ElementType), XmlIO.GetAttribute(xmlNode, "Element12Type"));
            Element1Index = XmlIO.GetAttributeInt(xmlNode, "Element1Index");
            Element2Index = XmlIO.GetAttributeInt(xmlNode, "Element2Index");
            Shape0 = building.Shapes.FirstOrDefault((shape) => shape.ID == XmlIO.GetAttributeInt(xmlNode, "Shape0ID"));
            Line0Index = XmlIO.GetAttributeInt(xmlNode, "Line0Index");
            MoveLine0ToCenter = XmlIO.GetAttributeBool(xmlNode, "MoveLine0ToCenter");
            // A missing axis shape makes the whole link unusable, so both mirrored shapes are
            // cleared as well. A missing Shape1 or Shape2 alone leaves the other references as
            // loaded.
            if (Shape0 == null) { Shape1 = Shape2 = null; }
        }

        public override VariableConstraintType ConstraintType
        {
            get { return VariableConstraintType.Symmetry; }
        }

        /// <summary>
        /// Treats two constraints as the same when every field matches, or when the two mirrored
        /// sides are swapped. The axis fields must match exactly in both cases.
        /// </summary>
        public override bool IsSame(VariableConstraint vc)
        {
            if (vc.ConstraintType != VariableConstraintType.Symmetry)
                return false;
            // The ConstraintType check above ensures that cons refers to the same object as vc,
            // cast so the symmetry fields can be read.
            var cons = vc as SymmetryConstraint;
            if(Shape1==vc.Shape1 && Shape2==vc.Shape2 && Element12Type==cons.Element12Type &&
                Element1Index==cons.Element1Index && Element2Index==cons.Element2Index &&
                Shape0==cons.Shape0 && Line0Index==cons.Line0Index && MoveLine0ToCenter==cons.MoveLine0ToCenter)
                return true;
            // Swapped-order match. For example, Shape1=A at index 2 with Shape2=B at index 5
            // equals Shape1=B at index 5 with Shape2=A at index 2.
            if (Shape1 == vc.Shape2 && Shape2 == vc.Shape1 && Element12Type == cons.Element12Type &&
                Element1Index == cons.Element2Index && Element2Index == cons.Element1Index &&
                Shape0 == cons.Shape0 && Line0Index == cons.Line0Index && MoveLine0ToCenter == cons.MoveLine0ToCenter)
                return true;
            return false;
        }

        /// <summary>
        /// Draws the first element in a darkened Shape1 colour and the second in a darkened Shape2
        /// colour. The axis is then drawn on top as a dashed line in a darkened Shape0 colour.
        /// </summary>
        protected override void Render2D(UI.IGraphics g, float width)
        {
            var color1 = Shape1.Color;
            // Each channel is scaled by 3/4 with integer division. For example, (200, 101, 40)
            // becomes (150, 75, 30), and FromArgb(r, g, b) makes it fully opaque.
            Color color = Color.FromArgb(color1.R*3/4, Shape1.Color.G*3/4, Shape1.Color.B*3/4);
            var line1 = Shape1.GetLines()[Element1Index];
            using (var pen = new Pen(color, width))
                switch (Element12Type)
                {
                    case ElementType.Line:
                        g.DrawLine(pen, line1.Point1, line1.Point2);
                        break;
                    case ElementType.Point:
                        // Vertex Element1Index is taken as the start point of line Element1Index.
                        RenderHelper.RenderAncherPoint(g, pen, line1.Point1);
                        break;
                    case ElementType.LineCenterPoint:
                        RenderHelper.RenderAncherPoint(g, pen, (line1.Point1+line1.Point2)/2);
                        break;
                    case ElementType.ShapeCenterPoint:
                        // The centre is the mean of every line's start point, which is the mean of
                        // the vertices. For example, a square with vertices (0,0), (2,0), (2,2)
                        // and (0,2) gives (1,1).
                        MassPoint center = MassPoint.Zero;
                        var lines = Shape1.GetLines();
                        for(int i=0; i<lines.Count; i++)
                            center += lines[i].Point1;
                        center /= lines.Count;
                        RenderHelper.RenderAncherPoint(g, pen, center);
                        break;
                }

            // Same drawing for the second element. Any change to the block above must be mirrored
            // here.
            var color2 = Shape2.Color;
            color = Color.FromArgb(color2.R * 3 / 4, Shape2.Color.G * 3 / 4, Shape2.Color.B * 3 / 4);
            var line2 = Shape2.GetLines()[Element2Index];
            using (var pen = new Pen(color, width))
                switch (Element12Type)
                {
                    case ElementType.Line:
                        g.DrawLine(pen, line2.Point1, line2.Point2);
                        break;
                    case ElementType.Point:
                        RenderHelper.RenderAncherPoint(g, pen, line2.Point1);
                        break;
                    case ElementType.LineCenterPoint:
                        RenderHelper.RenderAncherPoint(g, pen, (line2.Point1 + line2.Point2) / 2);
                        break;
                    case ElementType.ShapeCenterPoint:
                        MassPoint center = MassPoint.Zero;
                        var lines = Shape2.GetLines();
                        for (int i = 0; i < lines.Count; i++)
                            center += lines[i].Point1;
                        center /= lines.Count;
                        RenderHelper.RenderAncherPoint(g, pen, center);
                        break;
                }

            var color0 = Shape0.Color;
            color = Color.FromArgb(color0.R * 3 / 4, Shape0.Color.G * 3 / 4, Shape0.Color.B * 3 / 4);
            var lines0 = Shape0.GetLines();
            var line = lines0[Line0Index];
            // Replaces the side with the midline between it and the opposite side.
            if (MoveLine0ToCenter)
            {
                // The opposite side runs in the reverse direction, so its end point is paired with
                // this side's start point. For example, side 0 from (0,0) to (4,0) and side 2 from
                // (4,2) to (0,2) give an axis from (0,1) to (4,1).
                var line0 = lines0[(Line0Index + 2) % 4];
                line.Point1 = (line.Point1 + line0.Point2)/2;
                line.Point2 = (line.Point2 + line0.Point1)/2;
            }
            // The axis uses a fixed width of 4 rather than the width parameter. It is dashed so
            // that it stands apart from the elements.
            using (var pen = new Pen(color, 4))
            {
                pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                g.DrawLine(pen, line.Point1, line.Point2);
            }
        }

        /// <summary>
        /// Builds the variable name list that every QuadraticConstraint from GenerateConstraints is
        /// created with. Any variable that AddMatrixValue touches must be added here.
        /// </summary>
        public override List<string> GetVars()
        {
            var ret = new List<string>();
            switch (Element12Type)
            {
                // A line centre is listed with its Xl/Yl and Xv/Yv names, all keyed by the line
                // index.
                case ElementType.LineCenterPoint:
                    AddValueString(ret, "Xl", Shape1, Element1Index);
                    AddValueString(ret, "Yl", Shape1, Element1Index);
                    AddValueString(ret, "Xv", Shape1, Element1Index);
                    AddValueString(ret, "Yv", Shape1, Element1Index);
                    AddValueString(ret, "Xl", Shape2, Element2Index);
                    AddValueString(ret, "Yl", Shape2, Element2Index);
                    AddValueString(ret, "Xv", Shape2, Element2Index);
                    AddValueString(ret, "Yv", Shape2, Element2Index);
                    break;
                // Vertex variables are keyed by -index - 1, so vertex 0 maps to -1 and vertex 2
                // maps to -3.
                case ElementType.Point:
                    AddValueString(ret, "Xv", Shape1, -Element1Index-1);
                    AddValueString(ret, "Yv", Shape1, -Element1Index-1);
                    AddValueString(ret, "Xv", Shape2, -Element2Index - 1);
                    AddValueString(ret, "Yv", Shape2, -Element2Index - 1);
                    break;
                // Shape-wide variables use int.MaxValue as the key. ElementType.Line has no case
                // here, so for it only Shape0's vertices are listed.
                case ElementType.ShapeCenterPoint:
                    AddValueString(ret, "Xv", Shape1, int.MaxValue);
                    AddValueString(ret, "Yv", Shape1, int.MaxValue);
                    AddValueString(ret, "Xa", Shape1, int.MaxValue);
                    AddValueString(ret, "Ya", Shape1, int.MaxValue);
                    AddValueString(ret, "Xb", Shape1, int.MaxValue);
                    AddValueString(ret, "Yb", Shape1, int.MaxValue);
                    AddValueString(ret, "Xv", Shape2, int.MaxValue);
                    AddValueString(ret, "Yv", Shape2, int.MaxValue);
                    AddValueString(ret, "Xa", Shape2, int.MaxValue);
                    AddValueString(ret, "Ya", Shape2, int.MaxValue);
                    AddValueString(ret, "Xb", Shape2, int.MaxValue);
                    AddValueString(ret, "Yb", Shape2, int.MaxValue);
                    break;
            }
            if (MoveLine0ToCenter)
            {
                // Both midline endpoints are averages over all four vertices, so all of vertices 0
                // to 3 are needed.
                for (int i = 0; i < 4; i++)
                {
                    AddValueString(ret, "Xv", Shape0, -i-1);
                    AddValueString(ret, "Yv", Shape0, -i-1);
                }
            }
            else
            {
                // Only the two endpoints of the axis side are needed: its start vertex and its
                // wrapped end vertex.
                AddValueString(ret, "Xv", Shape0, -Line0Index - 1);
                AddValueString(ret, "Yv", Shape0, -Line0Index - 1);
                AddValueString(ret, "Xv", Shape0, Line0EndVertexKey);
                AddValueString(ret, "Yv", Shape0, Line0EndVertexKey);
            }
            return ret;
        }

        /// <summary>
        /// Returns two quadratic constraints, one per axis endpoint. Each expands to |p1 - v|^2 -
        /// |p2 - v|^2, where p1 and p2 are the mirrored points and v is an axis point. Both forms
        /// being zero puts p1 and p2 equidistant from both axis ends.
        /// </summary>
        public override List<QuadraticConstraint> GenerateConstraints()
        {
            List<QuadraticConstraint> ret = new List<QuadraticConstraint>();
            // The list is built once. ToArray gives each constraint its own array of the same
            // names.
            var vars = GetVars();
            if (MoveLine0ToCenter)
            {
                // The midline endpoints are the averages of vertex pairs. For sides 0 and 2 the pairs are
                // vertices 1&4 and 2&3. For sides 1 and 3 they are 2&1 and 3&4. Coefficient ±1
                // on each vertex gives 2× the average, which matches the −2 used below.
                if (Line0Index % 2 == 0)
                {
                    // The diagonal terms give |p1|^2 - |p2|^2. The cross terms with vertices 0 and
                    // 3 give -(v0 + v3)·(p1 - p2), which equals -2m·(p1 - p2) for their midpoint
                    // m.
                    var qc = new QuadraticConstraint(vars.ToArray(), true);
                    AddMatrixValue(qc.P, "X", Shape1, Element12Type, Element1Index, "X", Shape1, Element12Type, Element1Index, 1);
                    AddMatrixValue(qc.P, "Y", Shape1, Element12Type, Element1Index, "Y", Shape1, Element12Type, Element1Index, 1);
                    AddMatrixValue(qc.P, "X", Shape2, Element12Type, Element2Index, "X", Shape2, Element12Type, Element2Index, -1);
                    AddMatrixValue(qc.P, "Y", Shape2, Element12Type, Element2Index, "Y", Shape2, Element12Type, Element2Index, -1);
                    AddMatrixValue(qc.P, "Xv", Shape0, -1, "X", Shape1, Element12Type, Element1Index, -1);
                    AddMatrixValue(qc.P, "Yv", Shape0, -1, "Y", Shape1, Element12Type, Element1Index, -1);
                    AddMatrixValue(qc.P, "Xv", Shape0, -1, "X", Shape2, Element12Type, Element2Index, 1);
                    AddMatrixValue(qc.P, "Yv", Shape0, -1, "Y", Shape2, Element12Type, Element2Index, 1);
                    AddMatrixValue(qc.P, "Xv", Shape0, -4, "X", Shape1, Element12Type, Element1Index, -1);
                    AddMatrixValue(qc.P, "Yv", Shape0, -4, "Y", Shape1, Element12Type, Element1Index, -1);
                    AddMatrixValue(qc.P, "Xv", Shape0, -4, "X", Shape2, Element12Type, Element2Index, 1);
                    AddMatrixValue(qc.P, "Yv", Shape0, -4, "Y", Shape2, Element12Type, Element2Index, 1);
                    ret.Add(qc);

                    // Second midline endpoint, the average of vertices 1 and 2, built the same
                    // way.
                    var qc2 = new QuadraticConstraint(vars.ToArray(), true);
                    AddMatrixValue(qc2.P, "X", Shape1, Element12Type, Element1Index, "X", Shape1, Element12Type, Element1Index, 1);
                    AddMatrixValue(qc2.P, "Y", Shape1, Element12Type, Element1Index, "Y", Shape1, Element12Type, Element1Index, 1);
                    AddMatrixValue(qc2.P, "X", Shape2, Element12Type, Element2Index, "X", Shape2, Element12Type, Element2Index, -1);
                    AddMatrixValue(qc2.P, "Y", Shape2, Element12Type, Element2Index, "Y", Shape2, Element12Type, Element2Index, -1);
                    AddMatrixValue(qc2.P, "Xv", Shape0, -2, "X", Shape1, Element12Type, Element1Index, -1);
                    AddMatrixValue(qc2.P, "Yv", Shape0, -2, "Y", Shape1, Element12Type, Element1Index, -1);
                    AddMatrixValue(qc2.P, "Xv", Shape0, -2, "X", Shape2, Element12Type, Element2Index, 1);
                    AddMatrixValue(qc2.P, "Yv", Shape0, -2, "Y", Shape2, Element12Type, Element2Index, 1);
                    AddMatrixValue(qc2.P, "Xv", Shape0, -3, "X", Shape1, Element12Type, Element1Index, -1);
                    AddMatrixValue(qc2.P, "Yv", Shape0, -3, "Y", Shape1, Element12Type, Element1Index, -1);
                    AddMatrixValue(qc2.P, "Xv", Shape0, -3, "X", Shape2, Element12Type, Element2Index, 1);
                    AddMatrixValue(qc2.P, "Yv", Shape0, -3, "Y", Shape2, Element12Type, Element2Index, 1);
                    ret.Add(qc2);
                }
                else
                {
                    // Odd sides pair vertices 1 and 0 for the first midline endpoint and vertices
                    // 2 and 3 for the second.
                    var qc = new QuadraticConstraint(vars.ToArray(), true);
                    AddMatrixValue(qc.P, "X", Shape1, Element12Type, Element1Index, "X", Shape1, Element12Type, Element1Index, 1);
                    AddMatrixValue(qc.P, "Y", Shape1, Element12Type, Element1Index, "Y", Shape1, Element12Type, Element1Index, 1);
                    AddMatrixValue(qc.P, "X", Shape2, Element12Type, Element2Index, "X", Shape2, Element12Type, Element2Index, -1);
                    AddMatrixValue(qc.P, "Y", Shape2, Element12Type, Element2Index, "Y", Shape2, Element12Type, Element2Index, -1);
                    AddMatrixValue(qc.P, "Xv", Shape0, -2, "X", Shape1, Element12Type, Element1Index, -1);
                    AddMatrixValue(qc.P, "Yv", Shape0, -2, "Y", Shape1, Element12Type, Element1Index, -1);
                    AddMatrixValue(qc.P, "Xv", Shape0, -2, "X", Shape2, Element12Type, Element2Index, 1);
                    AddMatrixValue(qc.P, "Yv", Shape0, -2, "Y", Shape2, Element12Type, Element2Index, 1);
                    AddMatrixValue(qc.P, "Xv", Shape0, -1, "X", Shape1, Element12Type, Element1Index, -1);
                    AddMatrixValue(qc.P, "Yv", Shape0, -1, "Y", Shape1, Element12Type, Element1Index, -1);
                    AddMatrixValue(qc.P, "Xv", Shape0, -1, "X", Shape2, Element12Type, Element2Index, 1);
                    AddMatrixValue(qc.P, "Yv", Shape0, -1, "Y", Shape2, Element12Type, Element2Index, 1);
                    ret.Add(qc);

                    var qc2 = new QuadraticConstraint(vars.ToArray(), true);
                    AddMatrixValue(qc2.P, "X", Shape1, Element12Type, Element1Index, "X", Shape1, Element12Type, Element1Index, 1);
                    AddMatrixValue(qc2.P, "Y", Shape1, Element12Type, Element1Index, "Y", Shape1, Element12Type, Element1Index, 1);
                    AddMatrixValue(qc2.P, "X", Shape2, Element12Type, Element2Index, "X", Shape2, Element12Type, Element2Index, -1);
                    AddMatrixValue(qc2.P, "Y", Shape2, Element12Type, Element2Index, "Y", Shape2, Element12Type, Element2Index, -1);
                    AddMatrixValue(qc2.P, "Xv", Shape0, -3, "X", Shape1, Element12Type, Element1Index, -1);
                    AddMatrixValue(qc2.P, "Yv", Shape0, -3, "Y", Shape1, Element12Type, Element1Index, -1);
                    AddMatrixValue(qc2.P, "Xv", Shape0, -3, "X", Shape2, Element12Type, Element2Index, 1);
                    AddMatrixValue(qc2.P, "Yv", Shape0, -3, "Y", Shape2, Element12Type, Element2Index, 1);
                    AddMatrixValue(qc2.P, "Xv", Shape0, -4, "X", Shape1, Element12Type, Element1Index, -1);
                    AddMatrixValue(qc2.P, "Yv", Shape0, -4, "Y", Shape1, Element12Type, Element1Index, -1);
                    AddMatrixValue(qc2.P, "Xv", Shape0, -4, "X", Shape2, Element12Type, Element2Index, 1);
                    AddMatrixValue(qc2.P, "Yv", Shape0, -4, "Y", Shape2, Element12Type, Element2Index, 1);
                    ret.Add(qc2);
                }
            }
            else
            {
                // Cross terms of -2 and +2 with the start vertex v give |p1|^2 - |p2|^2 - 2v·p1 +
                // 2v·p2 = |p1 - v|^2 - |p2 - v|^2. For example, with v = (2,0), p1 = (3,1) and p2
                // = (3,-1), both distances squared are 2, so the form is 0.
                var qc = new QuadraticConstraint(vars.ToArray(), true);
                AddMatrixValue(qc.P, "X", Shape1, Element12Type, Element1Index, "X", Shape1, Element12Type, Element1Index, 1);
                AddMatrixValue(qc.P, "Y", Shape1, Element12Type, Element1Index, "Y", Shape1, Element12Type, Element1Index, 1);
                AddMatrixValue(qc.P, "X", Shape2, Element12Type, Element2Index, "X", Shape2, Element12Type, Element2Index, -1);
                AddMatrixValue(qc.P, "Y", Shape2, Element12Type, Element2Index, "Y", Shape2, Element12Type, Element2Index, -1);
                AddMatrixValue(qc.P, "Xv", Shape0, -Line0Index-1, "X", Shape1, Element12Type, Element1Index, -2);
                AddMatrixValue(qc.P, "Yv", Shape0, -Line0Index-1, "Y", Shape1, Element12Type, Element1Index, -2);
                AddMatrixValue(qc.P, "Xv", Shape0, -Line0Index-1, "X", Shape2, Element12Type, Element2Index, 2);
                AddMatrixValue(qc.P, "Yv", Shape0, -Line0Index-1, "Y", Shape2, Element12Type, Element2Index, 2);
                ret.Add(qc);

                // Same form about the end vertex of the axis side. Together the two forms hold
                // when p2 is p1 reflected across that side's line, or when p1 equals p2.
                var qc2 = new QuadraticConstraint(vars.ToArray(), true);
                AddMatrixValue(qc2.P, "X", Shape1, Element12Type, Element1Index, "X", Shape1, Element12Type, Element1Index, 1);
                AddMatrixValue(qc2.P, "Y", Shape1, Element12Type, Element1Index, "Y", Shape1, Element12Type, Element1Index, 1);
                AddMatrixValue(qc2.P, "X", Shape2, Element12Type, Element2Index, "X", Shape2, Element12Type, Element2Index, -1);
                AddMatrixValue(qc2.P, "Y", Shape2, Element12Type, Element2Index, "Y", Shape2, Element12Type, Element2Index, -1);
                AddMatrixValue(qc2.P, "Xv", Shape0, Line0EndVertexKey, "X", Shape1, Element12Type, Element1Index, -2);
                AddMatrixValue(qc2.P, "Yv", Shape0, Line0EndVertexKey, "Y", Shape1, Element12Type, Element1Index, -2);
                AddMatrixValue(qc2.P, "Xv", Shape0, Line0EndVertexKey, "X", Shape2, Element12Type, Element2Index, 2);
                AddMatrixValue(qc2.P, "Yv", Shape0, Line0EndVertexKey, "Y", Shape2, Element12Type, Element2Index, 2);
                ret.Add(qc2);
            }

            return ret;
        }

        /// <summary>
        /// Both arguments may stand for points built from several variables, each with a
        /// coefficient from GetPointVar. Every pair of variables receives value * coef1[i] *
        /// coef2[j], added to the existing entry so that repeated calls accumulate.
        /// </summary>
        protected void AddMatrixValue(PSymmMatrix p, string str1, MassShape shape1, ElementType type1, int idx1,
            string str2, MassShape shape2, ElementType type2, int idx2, double value)
        {
            double[] coef1, coef2;
            var str1a = GetPointVar(str1, shape1, type1, idx1, out coef1);
            var str2a = GetPointVar(str2, shape2, type2, idx2, out coef2);

            for(int i=0; i<str1a.Length; i++)
                for (int j = 0; j < str2a.Length; j++)
                {
                    // In a symmetric form x'Px, an off-diagonal entry counts at both (a,b) and
                    // (b,a). Doubling the diagonal keeps square terms on the same scale as cross
                    // terms.
                    if(str1a[i]!=str2a[j])
                        p[str1a[i], str2a[j]] = p[str1a[i], str2a[j]] + value * coef1[i] * coef2[j];
                    else
                        p[str1a[i], str2a[j]] = p[str1a[i], str2a[j]] + value * coef1[i] * coef2[j] * 2;
                }
        }

        /// <summary>
        /// Same accumulation, but the first argument is a plain variable from GetVar whose integer
        /// weights in idxs serve as its coefficients.
        /// </summary>
        protected void AddMatrixValue(PSymmMatrix p, string str1, MassShape shape1, int idx1,
            string str2, MassShape shape2, ElementType type2, int idx2, double value)
        {
            int[] idxs;
            double[] coef2;
            var str1a = GetVar(str1, shape1, idx1, out idxs);
            var str2a = GetPointVar(str2, shape2, type2, idx2, out coef2);

            for (int i = 0; i < str1a.Length; i++)
                for (int j = 0; j < str2a.Length; j++)
                {
                    // Same diagonal doubling as in the other overload.
                    if (str1a[i] != str2a[j])
                        p[str1a[i], str2a[j]] = p[str1a[i], str2a[j]] + value * idxs[i] * coef2[j];
                    else
                        p[str1a[i], str2a[j]] = p[str1a[i], str2a[j]] + value * idxs[i] * coef2[j] * 2;
                }
        }
    }
}
