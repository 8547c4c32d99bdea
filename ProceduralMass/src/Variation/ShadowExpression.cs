/*
 * Builds quadratic area expressions over building shape variables for a region built from a base
 * line and two offsets. The public Area finds the boundary edge nearest that base line. For each
 * region ring it then either adds a fixed area or subtracts a shoelace sum over vertex
 * expressions. Vertex makes those expressions: a point on a quad corner follows its base-line
 * endpoint plus the offset, and a point on a quad edge is a linearized line intersection. Any
 * other point stays constant.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using ProceduralMass.Common;
using ProceduralMass.Mass;
using ProceduralMass.Mass.Shape;
using ProceduralMass.Utility.Geometry;
using static ProceduralMass.Variation.Shadow;

namespace ProceduralMass.Variation
{
    public class ShadowExpression : BoundaryExpression
    {
        public ShadowExpression()
        {
            IsClosed = true;
            HasExternalShape = false;
        }

        protected internal Tuple<QuadraticExpression, QuadraticExpression> Vertex(InnerShadow shadow,
            LineInfo li,
            PointF pt, PointF ptPrev, PointF ptNext,
            Tuple<QuadraticExpression, QuadraticExpression> qe1, Tuple<QuadraticExpression, QuadraticExpression> qe2)
        {
            // Edges 0 and 2 run parallel to the base line; edges 1 and 3 are the sides at point 2
            // and point 1.
            PointF[] condPts = new PointF[4];
            condPts[0] = (PointF)(shadow.BaseLine.Point1 + shadow.Offset1);
            condPts[1] = (PointF)(shadow.BaseLine.Point2 + shadow.Offset1);
            condPts[2] = (PointF)(shadow.BaseLine.Point2 + shadow.Offset2);
            condPts[3] = (PointF)(shadow.BaseLine.Point1 + shadow.Offset2);

            QuadraticExpression qexp1 = null;
            QuadraticExpression qexp2 = null;
            bool OK = false;

            // find self-intersected edge
            for (int i = 0; i < 4; i++)
            {
                if (MassPoint.IsSame(condPts[i], pt))
                {
                    // Corners 0 and 3 lie on base point 1 and follow qe1, while corners 1 and 2
                    // follow qe2. The offset is then added into R of those passed-in expressions
                    // themselves.
                    switch (i)
                    {
                        case 0:
                        case 3:
                            qexp1 = qe1.Item1;
                            qexp2 = qe1.Item2;
                            break;
                        case 1:
                        case 2:
                            qexp1 = qe2.Item1;
                            qexp2 = qe2.Item2;
                            break;
                    }

                    switch (i)
                    {
                        case 0:
                        case 1:
                            qexp1.Expression.R += shadow.Offset1.X;
                            qexp2.Expression.R += shadow.Offset1.Y;
                            break;
                        case 2:
                        case 3:
                            qexp1.Expression.R += shadow.Offset2.X;
                            qexp2.Expression.R += shadow.Offset2.Y;
                            break;
                    }

                    OK = true;
                    break;
                }
            }

            if (!OK)
            {
                // find crossing edge
                for (int i = 0; i < 4; i++)
                {
                    PointF a = condPts[i];
                    PointF b = condPts[(i + 1) % 4];

                    MassLine ml = new MassLine(a, b);
                    if (ml.IsInside(pt))
                    {
                        double deltax = 0;
                        double deltay = 0;
                        Tuple<QuadraticExpression, QuadraticExpression> qe = null;

                        MassRectangle rect = Building.Shapes[li.Shape] as MassRectangle;
                        // Sides 1 and 3 move with the endpoint expression along the side
                        // direction. Edges 0 and 2 get new expressions over the variables of shape
                        // li.Shape, indexed shape*4 + 0..3 (shape 3 gives 12 to 15), using the
                        // base line's direction at the rectangle's rotation.
                        switch (i)
                        {
                            case 1:
                                qe = qe2;
                                deltax = shadow.Offset2.X - shadow.Offset1.X;
                                deltay = shadow.Offset2.Y - shadow.Offset1.Y;
                                break;
                            case 3:
                                qe = qe1;
                                deltax = shadow.Offset1.X - shadow.Offset2.X;
                                deltay = shadow.Offset1.Y - shadow.Offset2.Y;
                                break;
                            case 0:
                            case 2:
                                qexp1 = new QuadraticExpression(4);
                                qexp2 = new QuadraticExpression(4);
                                for (int j = 0; j < 4; j++)
                                {
                                    qexp1.VariableIndices[j] = (li.Shape << 2) | j;
                                    qexp2.VariableIndices[j] = (li.Shape << 2) | j;
                                }
                                deltax = li.Cos(rect.Rotation);
                                deltay = li.Sin(rect.Rotation);
                                break;
                        }

                        PointF ptn0, ptn1;
                        // The neighbouring edge that does not lie along this quad edge fixes the
                        // line the vertex slides on. If neither neighbour is on the quad edge, the
                        // next quad edge is tried.
                        if (ml.IsInside(ptPrev))
                        {
                            ptn0 = pt;
                            ptn1 = ptNext;
                        }
                        else if (ml.IsInside(ptNext))
                        {
                            ptn0 = ptPrev;
                            ptn1 = pt;
                        }
                        else
                        {
                            continue;
                        }

                        double dx = ptn1.X - ptn0.X;
                        double dy = ptn1.Y - ptn0.Y;
                        double d = Math.Sqrt(dx * dx + dy * dy);
                        double sin2 = dy / d;
                        double cos2 = dx / d;

                        // d0 is the cross product of (cos2, sin2) with delta. Near zero the lines
                        // are parallel and have no intersection, so null drops the vertex.
                        double d0 = deltay * cos2 - deltax * sin2;

                        if (Math.Abs(d0) < Settings.NumericThreshold)
                        {
                            return null;
                        }

                        switch (i)
                        {
                            case 1:
                            case 3:
                                // This is the intersection X = pt + u*(deltay*(Qx-ptx) -
                                // deltax*(Qy-pty))/d0, with Q the endpoint expression; the pt
                                // terms fold into R.
                                qexp1 = qe.Item1 * deltay * cos2 / d0 - qe.Item2 * deltax * cos2 / d0;
                                qexp2 = qe.Item1 * deltay * sin2 / d0 - qe.Item2 * deltax * sin2 / d0;
                                qexp1.Expression.R += (-deltax * sin2 * pt.X + deltax * cos2 * pt.Y) / d0;
                                qexp2.Expression.R += (-deltay * sin2 * pt.X + deltay * cos2 * pt.Y) / d0;
                                break;
                            case 0:
                            case 2:
                                // Uses the same formula with Q = rectangle X, Y. The size variable
                                // chosen by the line's parity gets cos2/2/d0. R makes the
                                // expression equal pt at the rectangle's current values.
                                qexp1.Expression.Q[0] = deltay * cos2 / d0;
                                qexp1.Expression.Q[1] = -deltax * cos2 / d0;
                                qexp2.Expression.Q[0] = deltay * sin2 / d0;
                                qexp2.Expression.Q[1] = -deltax * sin2 / d0;
                                qexp1.Expression.Q[3 - (li.Line & 1)] = cos2 / 2 / d0;
                                qexp2.Expression.Q[3 - (li.Line & 1)] = sin2 / 2 / d0;
                                qexp1.Expression.R = pt.X - qexp1.Expression.Q[0] * rect.X - qexp1.Expression.Q[1] * rect.Y - qexp1.Expression.Q[2] * rect.Size1 - qexp1.Expression.Q[3] * rect.Size2;
                                qexp2.Expression.R = pt.Y - qexp2.Expression.Q[0] * rect.X - qexp2.Expression.Q[1] * rect.Y - qexp2.Expression.Q[2] * rect.Size1 - qexp2.Expression.Q[3] * rect.Size2;
                                break;
                        }

                        OK = true;
                        break;
                    }
                }
            }

            if (!OK)
            {
                // A point on neither a corner nor an edge becomes constant x and y with no
                // variables.
                qexp1 = new QuadraticExpression(0);
                qexp1.Expression.R = pt.X;
                qexp2 = new QuadraticExpression(0);
                qexp2.Expression.R = pt.Y;
            }

            return new Tuple<QuadraticExpression, QuadraticExpression>(qexp1, qexp2);
        }

        public QuadraticExpression Area(InnerShadow shadow, Tuple<PointF[][], bool[]> shadowBoundary)
        {
            QuadraticExpression qexp = new QuadraticExpression(0);

            LineInfo li = null;
            VertexInfo vi1 = null;
            VertexInfo vi2 = null;
            PointF[] pts = new PointF[4];
            float dist = float.MaxValue;

            // Picks the edge minimizing the summed distances to both base endpoints, and keeps the
            // points before, at, after and beyond it.
            for (int i = 0; i < Boundary.Item1.Length; i++)
            {
                for (int j = 0; j < Boundary.Item1[i].Length; j++)
                {
                    float dist0 = (shadow.BaseLine.Point1 - Boundary.Item1[i][j]).Length
                        + (shadow.BaseLine.Point2 - Boundary.Item1[i][(j + 1) % Boundary.Item1[i].Length]).Length;

                    if (dist0 < dist)
                    {
                        dist = dist0;

                        li = Infos[i].LineInfos[j];
                        vi1 = Infos[i].VertexInfos[j];
                        vi2 = Infos[i].VertexInfos[(j + 1) % Infos[i].VertexInfos.Count];
                        pts[0] = Boundary.Item1[i][(j + Boundary.Item1[i].Length - 1) % Boundary.Item1[i].Length];
                        pts[1] = Boundary.Item1[i][j];
                        pts[2] = Boundary.Item1[i][(j + 1) % Boundary.Item1[i].Length];
                        pts[3] = Boundary.Item1[i][(j + 2) % Boundary.Item1[i].Length];
                    }
                }
            }

            for (int i = 0; i < shadowBoundary.Item1.Length; i++)
            {
                if (shadowBoundary.Item2[i])
                {
                    qexp.Expression.R += ProceduralMass.Utility.Geometry.Area.CalArea(shadowBoundary.Item1[i]);
                }
                else
                {
                    QuadraticExpression qexp0 = Area(shadow, li, shadowBoundary.Item1[i], vi1, vi2, pts);
                    // The shoelace sum in the other Area has the opposite sign to CalArea (unit
                    // square counterclockwise: -1 versus 1), so subtracting it adds the ring's
                    // area.
                    qexp -= qexp0;
                }
            }

            return qexp;
        }

        protected QuadraticExpression Area(InnerShadow shadow, LineInfo li,
            PointF[] pts,
            VertexInfo vi1, VertexInfo vi2,
            PointF[] pt4)
        {
            QuadraticExpression qexp = new QuadraticExpression(0);

            List<Tuple<QuadraticExpression, QuadraticExpression>> condExps = new List<Tuple<QuadraticExpression, QuadraticExpression>>();
            for (int i = 0; i < pts.Length; i++)
            {
                // Rebuilt on every pass because Vertex adds offsets into these expressions in
                // place.
                Tuple<QuadraticExpression, QuadraticExpression> vpip0 = Vertex(vi1, pt4[1], pt4[0], pt4[2]);
                Tuple<QuadraticExpression, QuadraticExpression> vpip1 = Vertex(vi2, pt4[2], pt4[1], pt4[3]);
                Tuple<QuadraticExpression, QuadraticExpression> e = Vertex(shadow, li, pts[i], pts[(i + pts.Length - 1) % pts.Length], pts[(i + 1) % pts.Length], vpip0, vpip1);

                // A null vertex is left out, so the polygon closes over the remaining points.
                if (e != null)
                    condExps.Add(e);
            }

            for (int i = 0; i < condExps.Count; i++)
            {
                Tuple<QuadraticExpression, QuadraticExpression> exp0 = condExps[i];
                Tuple<QuadraticExpression, QuadraticExpression> exp1 = condExps[(i + 1) % condExps.Count];
                qexp += (exp0.Item1 + exp1.Item1) * (exp0.Item2 - exp1.Item2) / 2;
            }

            return qexp;
        }
    }
}
