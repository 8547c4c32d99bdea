/*
 * Abstract base for a constraint linking two mass shapes. Load picks a subclass from the XML
 * element name, lets that subclass fill itself in, and discards the result if either shape was not
 * resolved. DrawThumbnail draws both shapes and the subclass's mark at a common scale, then adds
 * the constraint type as a label. The protected helpers turn shape elements (points, line
 * directions, line midpoints, shape centres) into named variables with coefficients. Other helpers
 * read those variables' current values, gather the names into a list, or add weighted products
 * into a PSymmMatrix for the quadratic terms a subclass builds in GenerateConstraints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Drawing;
using ProceduralMass.UI;
using ProceduralMass.Mass;
using ProceduralMass.Optimization;

namespace ProceduralMass.Constraint
{
    public abstract class VariableConstraint
    {
        /// <summary>
        /// Both shapes must be set before rendering or building variables; Load returns null rather
        /// than a constraint with either one missing.
        /// </summary>
        public MassShape Shape1 { get; set; }
        public MassShape Shape2 { get; set; }

        public bool Enabled { get; set; }

        protected internal abstract XmlNode Save(XmlDocument xmlDoc);

        public abstract VariableConstraintType ConstraintType { get; }

        /// <summary>
        /// Any element name other than the six listed throws FormatException, so callers see an
        /// error for unknown names but only a null for unresolved shapes.
        /// </summary>
        internal static VariableConstraint Load(XmlNode xmlNode, MassBuilding building)
        {
            VariableConstraint constraint;
            if (xmlNode.Name == "ParallelConstraint") constraint = new ParallelConstraint();
            else if (xmlNode.Name == "OrthogonalConstraint") constraint = new OrthogonalConstraint();
            else if (xmlNode.Name == "KeepSideConstraint") constraint = new KeepSideConstraint();
            else if (xmlNode.Name == "AlignmentConstraint") constraint = new AlignmentConstraint();
            else if (xmlNode.Name == "SameSizeConstraint") constraint = new SameSizeConstraint();
            else if (xmlNode.Name == "SymmetryConstraint") constraint = new SymmetryConstraint();
            else throw new FormatException();

            constraint.LoadInternal(xmlNode, building);
            if (constraint.Shape1 == null || constraint.Shape2 == null) return null;

            return constraint;
        }

        protected abstract void LoadInternal(XmlNode xmlNode, MassBuilding building);

        public abstract bool IsSame(VariableConstraint vc);

        public void Render2D(CanvasGraphics g)
        {
            // The canvas mark is drawn with width 6; the thumbnail passes 3.
            Render2D(g, 6);
        }

        public void DrawThumbnail(Graphics g, Rectangle bound, Font font)
        {
            ThumbmailGraphics tg = new ThumbmailGraphics(g);
            // Union bounding box of both shapes, so the thumbnail frames the pair together.
            float xMax = Math.Max(Shape1.XMax, Shape2.XMax);
            float xMin = Math.Min(Shape1.XMin, Shape2.XMin);
            float yMax = Math.Max(Shape1.YMax, Shape2.YMax);
            float yMin = Math.Min(Shape1.YMin, Shape2.YMin);

            // Fits the box into the bound and keeps a 60/64 margin; e.g. bound 128x64 and box
            // 20x10 give min(6.4, 6.4) * 0.9375 = 6.0. A box with zero width or height divides by
            // zero in float arithmetic.
            tg.Zoom = Math.Min(bound.Width / (xMax - xMin), bound.Height / (yMax - yMin)) * 60 / 64;
            tg.Center = new PointF((xMin + xMax) / 2, (yMin + yMax) / 2);
            // Horizontally the drawing is pinned 2 pixels from the left edge rather than centred,
            // which leaves the right side free for the label; vertically it is centred.
            tg.BoundCenter = new PointF(bound.Left + (xMax - xMin) / 2 * tg.Zoom + 2, (bound.Top + bound.Bottom) / 2f);

            using (Pen p = new Pen(Shape1.Color))
                Shape1.Render2D(tg, p);
            using (Pen p = new Pen(Shape2.Color))
                Shape2.Render2D(tg, p);
            // The constraint mark is drawn after both shapes so it lies on top of them.
            Render2D(tg, 3);

            using (Brush br = new SolidBrush(Color.Black))
            {
                SizeF size = g.MeasureString(ConstraintType.ToString(), font);
                // The label is right-aligned, and its top sits half a text height below the
                // vertical middle.
                g.DrawString(ConstraintType.ToString(), font, br, new PointF(bound.Right - size.Width, (bound.Top + bound.Bottom) / 2 + size.Height / 2));
            }
        }

        protected abstract void Render2D(IGraphics g, float width);

        public abstract List<String> GetVars();

        /// <summary>
        /// The first character of value names the coordinate and the second picks the element: 'v'
        /// for a point, 'l' for a line direction; any other second character throws. Only idx ==
        /// Int32.MaxValue takes the first branch, which gives a single per-shape variable with sign
        /// 1. For points, a non-negative idx means the start point of line idx, and a negative idx
        /// encodes point -idx-1, so -1 is point 0 and -3 is point 2.
        /// </summary>
        protected string[] GetVar(string value, MassShape shape, int idx, out int[] sign)
        {
            if (idx >= Int32.MaxValue)
            {
                sign = new int[] { 1 };
                return new string[] { value + shape.ID };
            }

            if (value[1] == 'v')
            {
                if (idx >= 0)
                    return shape.AbstractShape.GetPointVar(shape.AbstractShape.GetLinePointIndex(shape.AbstractShape.GetLineIndex(idx)), value.Substring(0, 1), out sign);
                else
                    return shape.AbstractShape.GetPointVar(shape.AbstractShape.GetPointIndex(-idx - 1), value.Substring(0, 1), out sign);
            }
            else if (value[1] == 'l')
                return shape.AbstractShape.GetLineDirVar(shape.AbstractShape.GetLineIndex(idx), value.Substring(0, 1), out sign);

            throw new ArgumentException();
        }

        /// <summary>
        /// Unlike GetVar, the factors here are real numbers, so midpoints and centres can be
        /// expressed. Element types or shape types that are not handled throw ArgumentException.
        /// </summary>
        protected string[] GetPointVar(string value, MassShape shape, ElementType type, int idx, out double[] factor)
        {
            switch (type)
            {
                case ElementType.Point:
                    {
                        int[] f;
                        string[] vars = shape.AbstractShape.GetPointVar(shape.AbstractShape.GetPointIndex(idx), value, out f);
                        factor = new double[f.Length];
                        // Assumes GetPointVar returns exactly one sign per variable.
                        for (int i = 0; i < vars.Length; i++) factor[i] = f[i];
                        return vars;
                    }
                case ElementType.LineCenterPoint:
                    {
                        int[] f1;
                        string[] pointVars = shape.AbstractShape.GetPointVar(shape.AbstractShape.GetLinePointIndex(shape.AbstractShape.GetLineIndex(idx)), value, out f1);
                        int[] f2;
                        string[] lineVars = shape.AbstractShape.GetLineDirVar(shape.AbstractShape.GetLineIndex(idx), value.Substring(0, 1), out f2);

                        string[] vars = new string[pointVars.Length + lineVars.Length];
                        factor = new double[f1.Length + f2.Length];

                        for (int i = 0; i < pointVars.Length; i++)
                        {
                            vars[i] = pointVars[i];
                            factor[i] = f1[i];
                        }

                        for (int i = 0; i < lineVars.Length; i++)
                        {
                            vars[i + pointVars.Length] = lineVars[i];
                            // A line centre is its start point plus half its direction vector, so
                            // the direction terms take factor 0.5.
                            factor[i + pointVars.Length] = 0.5 * f2[i];
                        }

                        return vars;
                    }
                case ElementType.ShapeCenterPoint:
                    switch (shape.ShapeType)
                    {
                        case MassShapeType.Rectangle:
                        case MassShapeType.Parallelogram:
                        case MassShapeType.Rhombus:
                        case MassShapeType.Square:
                            // For a parallelogram-type shape the centre is base point + (a + b)/2;
                            // for the equilateral triangle below it is the centroid, base point +
                            // (a + b)/3.
                            factor = new double[] { 1, 0.5, 0.5 };
                            return new string[] { value + "v" + shape.ID, value + "a" + shape.ID, value + "b" + shape.ID };
                        case MassShapeType.EquilateralTriangle:
                            factor = new double[] { 1, 1.0 / 3, 1.0 / 3 };
                            return new string[] { value + "v" + shape.ID, value + "a" + shape.ID, value + "b" + shape.ID };
                    }
                    break;

            }
            throw new ArgumentException();
        }

        /// <summary>
        /// Evaluates the signed sum that GetVar describes; e.g. variables {Xv, Xa} with signs {1,
        /// -1} give BasePoint.X - VectorA.X.
        /// </summary>
        protected double GetValue(string value, MassShape shape, int idx)
        {
            int[] factor;
            string[] vars = GetVar(value, shape, idx, out factor);

            double v = 0;
            for (int i = 0; i < vars.Length; i++)
            {
                // Each value is read through dynamic from the BasePoint, VectorA or VectorB of the
                // abstract shape (parallelogram or triangle); the variable name picks which one
                // and which coordinate, so every term reads the same shape's value.
                dynamic abstractShape = shape.AbstractShape;
                double val;
                if (vars[i].StartsWith("Xv")) val = abstractShape.BasePoint.X;
                else if (vars[i].StartsWith("Yv")) val = abstractShape.BasePoint.Y;
                else if (vars[i].StartsWith("Xa")) val = abstractShape.VectorA.X;
                else if (vars[i].StartsWith("Ya")) val = abstractShape.VectorA.Y;
                else if (vars[i].StartsWith("Xb")) val = abstractShape.VectorB.X;
                else if (vars[i].StartsWith("Yb")) val = abstractShape.VectorB.Y;
                else throw new Exception();

                v += val * factor[i];
            }
            return v;
        }

        /// <summary>
        /// Same evaluation as GetValue, but for element types and with the real factors from
        /// GetPointVar.
        /// </summary>
        protected double GetPointValue(string value, MassShape shape, ElementType type, int idx)
        {
            double[] factor;
            string[] vars = GetPointVar(value, shape, type, idx, out factor);

            double v = 0;
            for (int i = 0; i < vars.Length; i++)
            {
                dynamic abstractShape = shape.AbstractShape;
                double val;
                if (vars[i].StartsWith("Xv")) val = abstractShape.X.BasePoint;
                else if (vars[i].StartsWith("Yv")) val = abstractShape.Y.BasePoint;
                else if (vars[i].StartsWith("Xa")) val = abstractShape.X.VectorA;
                else if (vars[i].StartsWith("Ya")) val = abstractShape.Y.VectorA;
                else if (vars[i].StartsWith("Xb")) val = abstractShape.X.VectorB;
                else if (vars[i].StartsWith("Yb")) val = abstractShape.Y.VectorB;
                else throw new Exception();

                v += val * factor[i];
            }
            return v;
        }

        /// <summary>
        /// Appends only names not already present, which keeps first-seen order and gives each
        /// variable a single entry.
        /// </summary>
        protected void AddValueString(List<string> variables, string str, MassShape shape, int idx)
        {
            int[] factor;
            string[] vars = GetVar(str, shape, idx, out factor);

            for (int i = 0; i < vars.Length; i++)
                if (!variables.Contains(vars[i])) variables.Add(vars[i]);
        }

        /// <summary>
        /// Adds value times the product of two linear combinations into the matrix. For example,
        /// vars1 {Xv1} with sign 1 and vars2 {Xv1, Xa1} with signs {1, 1} at value 2 add 4 to
        /// [Xv1,Xv1] and 2 to [Xv1,Xa1].
        /// </summary>
        protected void AddMatrixValue(PSymmMatrix p, string str1, MassShape shape1, int idx1, string str2, MassShape shape2, int idx2, double value)
        {
            int[] f1, f2;
            string[] vars1 = GetVar(str1, shape1, idx1, out f1);
            string[] vars2 = GetVar(str2, shape2, idx2, out f2);

            for (int i = 0; i < vars1.Length; i++)
                for (int j = 0; j < vars2.Length; j++)
                {
                    // Entries where both variables are the same get twice the product that a pair
                    // of different variables gets.
                    if (vars1[i] != vars2[j])
                        p[vars1[i], vars2[j]] = p[vars1[i], vars2[j]] + value * f1[i] * f2[j];
                    else
                        p[vars1[i], vars2[j]] = p[vars1[i], vars2[j]] + value * f1[i] * f2[j] * 2;
                }
        }

        public abstract List<QuadraticConstraint> GenerateConstraints();
    }
}
