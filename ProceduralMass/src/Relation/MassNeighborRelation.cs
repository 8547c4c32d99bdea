/*
 * Links a line of one mass shape to a line of another as neighbours, saves that link as XML and
 * turns it into quadratic constraints over the shapes' variables. A tag such as "Xv" or "Yl",
 * together with shape index 1 or 2, resolves through GetVar to one or more underlying variable
 * names, each with a sign. GetVars gathers these names into the ordered list that every constraint
 * is built over. Both AddMatrixValue overloads then add signed products of those names into a
 * constraint's P matrix. Shape1, Shape2 and both line indices must be set before GetVars or
 * GenerateConstraints is called.
 */
using System;
using System.Collections.Generic;
using ProceduralMass.Mass;
using System.Linq;
using ProceduralMass.Utility;
using System.Xml;
using ProceduralMass.Optimization;

namespace ProceduralMass.Relation
{
    public class MassNeighborRelation : MassRelation
    {
        /// <summary>
        /// Both indices go through the shape's AbstractShape.GetLineIndex before any variable
        /// lookup, never straight into a line list.
        /// </summary>
        public int Line1Index { get; set; }
        public int Line2Index { get; set; }

        /// <summary>
        /// These flags decide which of the two optional constraints GenerateConstraints adds; they
        /// load with a default of false, so a node lacking them yields only the first two
        /// constraints.
        /// </summary>
        public bool Shape1StartInside { get; set; }
        public bool Shape1EndInside { get; set; }
        public bool Shape2StartInside { get; set; }
        public bool Shape2EndInside { get; set; }

        protected internal override XmlNode Save(XmlDocument xmlDoc)
        {
            XmlNode node = xmlDoc.CreateElement("NeighborRelation");
            // Shapes are stored by ID, so loading needs a building whose Shapes contain those IDs.
            XmlIO.SetAttribute(node, xmlDoc, "Shape1ID", Shape1.ID);
            XmlIO.SetAttribute(node, xmlDoc, "Shape2ID", Shape2.ID);
            XmlIO.SetAttribute(node, xmlDoc, "Line1Index", Line1Index);
            XmlIO.SetAttribute(node, xmlDoc, "Line2Index", Line2Index);
            XmlIO.SetAttribute(node, xmlDoc, "Shape1StartInside", Shape1StartInside);
            XmlIO.SetAttribute(node, xmlDoc, "Shape1EndInside", Shape1EndInside);
            XmlIO.SetAttribute(node, xmlDoc, "Shape2StartInside", Shape2StartInside);
            XmlIO.SetAttribute(node, xmlDoc, "Shape2EndInside", Shape2EndInside);
            XmlIO.SetAttribute(node, xmlDoc, "Valid", Valid);
            XmlIO.SetAttribute(node, xmlDoc, "Enabled", Enabled);
            return node;
        }

        protected override void LoadInternal(XmlNode xmlNode, MassBuilding building)
        {
            if (xmlNode.Name != "NeighborRelation") throw new FormatException();
            // First throws when no shape has the stored ID, which aborts the load.
            Shape1 = building.Shapes.First<MassShape>(delegate(MassShape shape) { return shape.ID == XmlIO.GetAttributeInt(xmlNode, "Shape1ID"); });
            Shape2 = building.Shapes.First<MassShape>(delegate(MassShape shape) { return shape.ID == XmlIO.GetAttributeInt(xmlNode, "Shape2ID"); });
            Line1Index = XmlIO.GetAttributeInt(xmlNode, "Line1Index");
            Line2Index = XmlIO.GetAttributeInt(xmlNode, "Line2Index");
            Shape1StartInside = XmlIO.GetAttributeBool(xmlNode, "Shape1StartInside", false);
            Shape1EndInside = XmlIO.GetAttributeBool(xmlNode, "Shape1EndInside", false);
            Shape2StartInside = XmlIO.GetAttributeBool(xmlNode, "Shape2StartInside", false);
            Shape2EndInside = XmlIO.GetAttributeBool(xmlNode, "Shape2EndInside", false);
            // Unlike the inside flags, Valid and Enabled are read with no fallback value.
            Valid = XmlIO.GetAttributeBool(xmlNode, "Valid");
            Enabled = XmlIO.GetAttributeBool(xmlNode, "Enabled");
        }

        public List<string> GetVars()
        {
            // Names are ordered shape 1 point, shape 1 direction, shape 2 point, shape 2
            // direction; a name already listed is skipped, so an underlying variable shared by
            // both shapes appears once.
            List<string> strs = new List<string>();
            AddValueString(strs, "Xv", 1);
            AddValueString(strs, "Yv", 1);
            AddValueString(strs, "Xl", 1);
            AddValueString(strs, "Yl", 1);
            AddValueString(strs, "Xv", 2);
            AddValueString(strs, "Yv", 2);
            AddValueString(strs, "Xl", 2);
            AddValueString(strs, "Yl", 2);
            return strs;
        }

        public List<QuadraticConstraint> GenerateConstraints()
        {
            List<QuadraticConstraint> qcs = new List<QuadraticConstraint>();
            List<string> vars = GetVars();

            // Encodes Xl1*Yl2 - Xl2*Yl1, the cross product of the two line directions, which is
            // zero when they are parallel.
            QuadraticConstraint qc1 = new QuadraticConstraint(vars.ToArray(), true);
            AddMatrixValue(qc1.P, "Xl", 1, "Yl", 2, 1.0);
            AddMatrixValue(qc1.P, "Xl", 2, "Yl", 1, -1.0);
            qcs.Add(qc1);

            QuadraticConstraint qc2 = new QuadraticConstraint(vars.ToArray(), true);
            AddMatrixValue(qc2.P, "Xl", 1, "Yv", 2, 1.0);
            AddMatrixValue(qc2.P, "Xl", 1, "Yv", 1, -1.0);
            AddMatrixValue(qc2.P, "Yl", 1, "Xv", 2, -1.0);
            AddMatrixValue(qc2.P, "Yl", 1, "Xv", 1, 1.0);
            qcs.Add(qc2);

            QuadraticConstraint qc3 = null;
            bool neg = false;

            // Both flags true gives a constraint built with true; exactly one true gives one built
            // with false, negated only when Shape1StartInside is the one set; neither set adds
            // nothing.
            if (Shape1StartInside && Shape2EndInside) qc3 = new QuadraticConstraint(vars.ToArray(), true);
            else if (!Shape1StartInside && Shape2EndInside) qc3 = new QuadraticConstraint(vars.ToArray(), false);
            else if (Shape1StartInside && !Shape2EndInside) { qc3 = new QuadraticConstraint(vars.ToArray(), false); neg = true; }
            if (qc3 != null) { AddInside(qc3, Shape1, Line1Index, Shape2, Line2Index, neg); qcs.Add(qc3); }

            QuadraticConstraint qc4 = null;
            neg = false;
            if (Shape2StartInside && Shape1EndInside) qc4 = new QuadraticConstraint(vars.ToArray(), true);
            else if (!Shape2StartInside && Shape1EndInside) qc4 = new QuadraticConstraint(vars.ToArray(), false);
            else if (Shape2StartInside && !Shape1EndInside) { qc4 = new QuadraticConstraint(vars.ToArray(), false); neg = true; }
            if (qc4 != null) { AddInside(qc4, Shape2, Line2Index, Shape1, Line1Index, neg); qcs.Add(qc4); }


            return qcs;
        }

        private void AddInside(QuadraticConstraint qc, MassShape shape1, int line1Index, MassShape shape2, int line2Index, bool neg)
        {
            // Each line's CCW flag picks which of its points enters the constraint, either v or v
            // plus l.
            bool dir1 = shape1.AbstractShape.GetLineCCW(shape1.AbstractShape.GetLineIndex(line1Index));
            bool dir2 = shape2.AbstractShape.GetLineCCW(shape2.AbstractShape.GetLineIndex(line2Index));

            List<string> v1str = new List<string>();
            List<string> v2str = new List<string>();
            List<int> v1sign = new List<int>();
            List<int> v2sign = new List<int>();
            int s;
            if (dir1)
            {
                v1str.Add("v");
                v1sign.Add(1);
                s = 1;
            }
            else
            {
                v1str.Add("v"); v1str.Add("l");
                v1sign.Add(1); v1sign.Add(1);
                s = -1;
            }

            if (dir2)
            {
                v2str.Add("v"); v2str.Add("l");
                v2sign.Add(1); v2sign.Add(1);
            }
            else
            {
                v2str.Add("v");
                v2sign.Add(1);
            }

            // Together the four calls add s * l1 · (p1 - p2) over X and Y, where p1 and p2 are the
            // chosen points; neg turns this into s * l1 · (p2 - p1). Example: both CCW, neg false
            // gives Xl1*Xv1 - Xl1*(Xv2 + Xl2) plus the same Y terms.
            AddMatrixValue(qc.P, shape1, line1Index, "X", s, shape2, line2Index, "X", v2str, v2sign, neg ? 1.0 : -1.0);
            AddMatrixValue(qc.P, shape1, line1Index, "X", s, shape1, line1Index, "X", v1str, v1sign, neg ? -1.0 : 1.0);

            AddMatrixValue(qc.P, shape1, line1Index, "Y", s, shape2, line2Index, "Y", v2str, v2sign, neg ? 1.0 : -1.0);
            AddMatrixValue(qc.P, shape1, line1Index, "Y", s, shape1, line1Index, "Y", v1str, v1sign, neg ? -1.0 : 1.0);
        }

        private void AddMatrixValue(PSymmMatrix p, MassShape shape1, int line1Index, string l1, int l1s, MassShape shape2, int line2Index, string v2, List<string> v2vs, List<int> v2ss, double value)
        {
            // Each tag in v2vs adds one product, so the list {"v","l"} with signs {1,1} makes the
            // second factor the point plus the direction.
            for (int c = 0; c < v2vs.Count; c++)
            {
                int[] s1;
                // vv1 does not depend on c and is fetched again on each pass.
                string[] vv1 = shape1.AbstractShape.GetLineDirVar(shape1.AbstractShape.GetLineIndex(line1Index), l1, out s1);

                int[] s2;
                string[] vv2;
                // Any tag other than "v" or "l" throws ArgumentException.
                if (v2vs[c] == "v") vv2 = shape2.AbstractShape.GetPointVar(shape2.AbstractShape.GetLinePointIndex(shape2.AbstractShape.GetLineIndex(line2Index)), v2, out s2);
                else if (v2vs[c] == "l") vv2 = shape2.AbstractShape.GetLineDirVar(shape2.AbstractShape.GetLineIndex(line2Index), v2, out s2);
                else throw new ArgumentException();

                for (int i = 0; i < vv1.Length; i++)
                {
                    for (int j = 0; j < vv2.Length; j++)
                    {
                        // The coefficient multiplies value, the line sign, the tag sign and both
                        // underlying signs; it is doubled when both names are the same variable,
                        // so the squared term gets double the coefficient given to a product of
                        // two different variables.
                        if (vv1[i] != vv2[j]) p[vv1[i], vv2[j]] += value * l1s * v2ss[c] * s1[i] * s2[j];
                        else p[vv1[i], vv2[j]] += value * l1s * v2ss[c] * s1[i] * s2[j] * 2.0;
                    }
                }
            }
        }

        /// <summary>
        /// The first character of value gives the axis ("X" or "Y") and the second picks direction
        /// 'l' or point 'v'; the returned names come with a parallel sign array.
        /// </summary>
        private string[] GetVar(string value, int index, out int[] sign)
        {
            MassShape shape;
            int lineIndex;
            switch (index)
            {
                case 1: shape = Shape1; lineIndex = Line1Index; break;
                case 2: shape = Shape2; lineIndex = Line2Index; break;
                // Only 1 and 2 are valid indices; anything else throws ArgumentException.
                default: throw new ArgumentException();
            }
            if (value[1] == 'l') return shape.AbstractShape.GetLineDirVar(shape.AbstractShape.GetLineIndex(lineIndex), value.Substring(0, 1), out sign);
            else if (value[1] == 'v') return shape.AbstractShape.GetPointVar(shape.AbstractShape.GetLinePointIndex(shape.AbstractShape.GetLineIndex(lineIndex)), value.Substring(0, 1), out sign);
            else throw new ArgumentException();
        }

        private void AddValueString(List<string> variables, string str, int idx)
        {
            int[] sign;
            string[] vars = GetVar(str, idx, out sign);
            // Contains is a linear scan, which keeps the first occurrence and its position.
            for (int i = 0; i < vars.Length; i++) if (!variables.Contains(vars[i])) variables.Add(vars[i]);
        }

        /// <summary>
        /// Adds value times the product of the two tags' sign arrays for every name pair, doubling
        /// the coefficient on matching names exactly as the shape-based overload does.
        /// </summary>
        private void AddMatrixValue(PSymmMatrix p, string stri, int idxi, string strj, int idxj, double value)
        {
            int[] signi;
            int[] signj;
            string[] vari = GetVar(stri, idxi, out signi);
            string[] varj = GetVar(strj, idxj, out signj);

            for (int i = 0; i < vari.Length; i++)
            {
                for (int j = 0; j < varj.Length; j++)
                {
                    if (vari[i] != varj[j]) p[vari[i], varj[j]] += value * signi[i] * signj[j];
                    else p[vari[i], varj[j]] += value * signi[i] * signj[j] * 2.0;
                }
            }
        }
    }
}
