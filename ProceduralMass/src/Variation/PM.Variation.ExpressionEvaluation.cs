/*
 * Builds symbolic expressions for the area and perimeter of one or more boundary polygons, written
 * in terms of the building's shape variables: four per shape (centre X, centre Y, Size1, Size2).
 * AnalyseBoundary must run first, after Building and Boundary are set. It matches every boundary
 * edge to the shape side it overlaps most and classifies each vertex as a lone shape corner or a
 * crossing of two sides. It then rewrites references to MassCorner shapes into the rectangles they
 * refer to. Vertex turns each classified vertex into x and y expressions, and HalfEdge projects
 * vertices onto a side. Area combines vertex expressions with the shoelace formula, and Perimeter
 * adds pairs of half-edges.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ProceduralMass.Common;
using ProceduralMass.Mass;
using ProceduralMass.Mass.Shape;
using ProceduralMass.Optimization;

using MathWorks.MATLAB.NET.Arrays;

namespace ProceduralMass.Variation
{
    /// <summary>
    /// Links a fixed set of boundary polygons to the shapes of a building. Area and Perimeter are
    /// then expressed as functions of those shapes' position and size variables rather than as
    /// plain numbers.
    /// </summary>
    public class BoundaryExpression
    {
        /// <summary>
        /// Holds one BoundaryInfo per polygon in Boundary.Item1, in the same order. Area and
        /// Perimeter pair Infos[i] with Boundary.Item1[i], so this list must be rebuilt by
        /// AnalyseBoundary whenever Boundary or Building changes.
        /// </summary>
        protected internal List<BoundaryInfo> Infos = new List<BoundaryInfo>();

        /// <summary>
        /// A new boundary is closed and has no external shape. Both flags change how
        /// AnalyseBoundary and Perimeter count edges and how hard AnalyseBoundary searches.
        /// </summary>
        public BoundaryExpression()
        {
            this.HasExternalShape = false;
            this.IsClosed = true;
        }

        /// <summary>
        /// The shapes whose sides and corners the boundary vertices are expressed against; indices
        /// into Building.Shapes are what LineInfo and StandaloneVertexInfo store.
        /// </summary>
        public MassBuilding Building { get; set; }
        /// <summary>
        /// Item1 holds one point array per polygon; every point becomes one vertex expression.
        /// </summary>
        public Tuple<PointF[][], bool[]> Boundary { get; set; }
        /// <summary>
        /// When true, the fallback side search in AnalyseBoundary gives up after a bounded number
        /// of threshold doublings and leaves the edge unmatched (shape -1).
        /// </summary>
        public bool HasExternalShape { get; set; }
        /// <summary>
        /// When false, each polygon is a polyline: its last point does not connect back to the
        /// first, so it has one edge fewer than points.
        /// </summary>
        public bool IsClosed { get; set; }

        /// <summary>
        /// Assigns MassShape indices and Shape vertices to vertices in the boundary.
        /// </summary>
        public void AnalyseBoundary()
        {
            // Cleared so that running the analysis again replaces the earlier result instead of
            // appending a second set of entries.
            this.Infos.Clear();
            #region AnalyseBoundary
            for (int p = 0; p < Boundary.Item1.Length; p++)
            {
                BoundaryInfo bi = new BoundaryInfo();
                // A closed polygon with n points has n edges, the last running from point n-1 back
                // to point 0 through the modulo below; an open one has n-1 edges.
                for (int i = 0; i < (this.IsClosed ? Boundary.Item1[p].Length : Boundary.Item1[p].Length - 1); i++)
                {
                    // First pass: pick the shape side whose overlap with this boundary edge is
                    // longest. maxIndex stays -1 when no side overlaps at all.
                    float maxLen = 0;
                    int maxIndex = -1;
                    int maxSide = -1;

                    for (int j = 0; j < Building.Shapes.Count; j++)
                    {
                        List<MassLine> ls = Building.Shapes[j].GetLines();
                        for (int k = 0; k < 4; k++)
                        {
                            MassLine lk = ls[k];
                            // The edge runs from point i to point i+1, wrapping to point 0 for the
                            // final edge of a closed polygon.
                            MassLine li = MassLine.IntersectLine(lk, new MassLine(Boundary.Item1[p][i], Boundary.Item1[p][(i + 1) % Boundary.Item1[p].Length]), true);
                            if (li != null && li.Length > maxLen)
                            {
                                maxLen = li.Length;
                                maxIndex = j;
                                maxSide = k;
                            }
                        }
                    }

                    // Settings.NumericThreshold is a shared setting, so its value is saved here
                    // and put back after the search.
                    float previousNT = Settings.NumericThreshold;
                    // Fallback when nothing overlaps: among sides that contain both edge
                    // endpoints, take the one most nearly parallel to the edge. If none qualifies,
                    // the threshold is doubled and the search repeated.
                    while (maxIndex == -1)
                    {
                        float minAngle = (float)Math.PI;
                        for (int j = 0; j < Building.Shapes.Count; j++)
                        {
                            List<MassLine> ls = Building.Shapes[j].GetLines();
                            for (int k = 0; k < 4; k++)
                            {
                                MassLine lk = ls[k];
                                if (lk.IsInside(Boundary.Item1[p][i]) && lk.IsInside(Boundary.Item1[p][(i + 1) % Boundary.Item1[p].Length]))
                                {
                                    // The direction difference is folded into [-pi/2, pi/2] and
                                    // made absolute, so opposite directions count as parallel.
                                    // Example: a difference of 170 degrees becomes -10 degrees,
                                    // then 10.
                                    float a = (float)(lk.Dir - new MassLine(Boundary.Item1[p][i], Boundary.Item1[p][(i + 1) % Boundary.Item1[p].Length]).Dir);
                                    while (a < -Math.PI / 2)
                                    {
                                        a += (float)Math.PI;
                                    }
                                    while (a > Math.PI / 2)
                                    {
                                        a -= (float)Math.PI;
                                    }
                                    a = (float)Math.Abs(a);
                                    if (a < minAngle)
                                    {
                                        minAngle = a;
                                        maxIndex = j;
                                        maxSide = k;
                                    }
                                }
                            }
                        }

                        // The check runs after each search and before the next doubling. The
                        // searches therefore run at 1, 2, 4, 8 and 16 times the saved threshold,
                        // and 16 > 10 ends the loop with maxIndex possibly still -1.
                        if (this.HasExternalShape && Settings.NumericThreshold > previousNT * 10)
                        {
                            // this is an external boundary, and beyond a reasonable distance, exit
                            break;
                        }

                        // enlarge the threshold and try again
                        Settings.NumericThreshold *= 2;
                    }
                    // Restored even when the loop ended by break, so later geometry tests use the
                    // original tolerance.
                    Settings.NumericThreshold = previousNT;

                    // LineInfos[i] describes edge i, starting at point i. A shape of -1 means the
                    // edge follows no shape side and is treated as part of the fixed boundary.
                    bi.LineInfos.Add(new LineInfo(maxIndex, maxSide));
                }

                // The extra entry makes LineInfos.Count equal the point count, as it is for closed
                // polygons.
                if (!this.IsClosed)
                {
                    // for open boundary, add one line info in the end to cover the last vertex
                    bi.LineInfos.Add(new LineInfo(-1, -1));
                }

                // Entry i here is the vertex shared by edge i and edge i+1, which is point i+1.
                // For an open polygon the loop stops before the sentinel entry, covering points 1
                // to n-2.
                for (int i = 0; i < (this.IsClosed ? bi.LineInfos.Count : bi.LineInfos.Count - 2); i++)
                {
                    // When both edges lie on the same shape, the vertex is that shape's corner
                    // whose index equals the following side, since corner k starts side k. Two -1
                    // shapes also land here as a standalone vertex of shape -1.
                    if (bi.LineInfos[i].Shape == bi.LineInfos[(i + 1) % bi.LineInfos.Count].Shape)
                    {
                        // a standalone vertex
                        bi.VertexInfos.Add(new StandaloneVertexInfo(bi.LineInfos[i].Shape, bi.LineInfos[(i + 1) % bi.LineInfos.Count].Line));
                    }
                    else
                    {
                        // an intersection vertex
                        bi.VertexInfos.Add(new IntersectVertexInfo(bi.LineInfos[i], bi.LineInfos[(i + 1) % bi.LineInfos.Count]));
                    }
                }

                if (this.IsClosed)
                {
                    // Moving the last entry to the front aligns VertexInfos[i] with point i.
                    // Example with 4 points: entries for points 1,2,3,0 become 0,1,2,3.
                    VertexInfo viLast = bi.VertexInfos.Last();
                    bi.VertexInfos.Remove(viLast);
                    bi.VertexInfos.Insert(0, viLast);
                }
                else
                {
                    // The open ends get the start corner of the first side and the end corner
                    // ((Line+1) mod 4) of the last real side. This gives one vertex per point, n
                    // in all.
                    bi.VertexInfos.Insert(0, new StandaloneVertexInfo(bi.LineInfos[0].Shape, bi.LineInfos[0].Line));
                    bi.VertexInfos.Add(new StandaloneVertexInfo(bi.LineInfos[bi.LineInfos.Count - 2].Shape, (bi.LineInfos[bi.LineInfos.Count - 2].Line + 1) % 4));
                }

                this.Infos.Add(bi);
            }

            // find corners that are the only intersection of two rectangles
            foreach (BoundaryInfo bi in this.Infos)
            {
                // Replacements are collected and applied after the loop because assigning into a
                // List during foreach over it makes the enumerator throw.
                List<Tuple<int, IntersectVertexInfo>> toReplace = new List<Tuple<int, IntersectVertexInfo>>();
                foreach (VertexInfo vi in bi.VertexInfos)
                {
                    if (vi is IntersectVertexInfo)
                    {
                        // if any of the sides contains MassCorner, replace it
                        IntersectVertexInfo iv = vi as IntersectVertexInfo;
                        // LineInfo objects are shared by reference with bi.LineInfos and with
                        // neighbouring IntersectVertexInfos. Rewriting Shape and Line here changes
                        // those entries too, and later tests see the new shape.
                        if (iv.Line1.Shape != -1 && Building.Shapes[iv.Line1.Shape] is MassCorner)
                        {
                            // A corner side index maps to its referenced rectangle side: side 1
                            // uses Ref1, 2 uses Ref2, 0 uses Ref3 and 3 uses Ref4. The same table
                            // is repeated for Line2 and for LineInfos below.
                            switch (iv.Line1.Line)
                            {
                                case 1:
                                    MassRectangle rect1 = (Building.Shapes[iv.Line1.Shape] as MassCorner).RefRect1;
                                    iv.Line1.Line = (Building.Shapes[iv.Line1.Shape] as MassCorner).RefLine1;
                                    iv.Line1.Shape = Building.Shapes.IndexOf(rect1);
                                    break;
                                case 2:
                                    MassRectangle rect2 = (Building.Shapes[iv.Line1.Shape] as MassCorner).RefRect2;
                                    iv.Line1.Line = (Building.Shapes[iv.Line1.Shape] as MassCorner).RefLine2;
                                    iv.Line1.Shape = Building.Shapes.IndexOf(rect2);
                                    break;
                                case 0:
                                    MassRectangle rect3 = (Building.Shapes[iv.Line1.Shape] as MassCorner).RefRect3;
                                    iv.Line1.Line = (Building.Shapes[iv.Line1.Shape] as MassCorner).RefLine3;
                                    iv.Line1.Shape = Building.Shapes.IndexOf(rect3);
                                    break;
                                case 3:
                                    MassRectangle rect4 = (Building.Shapes[iv.Line1.Shape] as MassCorner).RefRect4;
                                    iv.Line1.Line = (Building.Shapes[iv.Line1.Shape] as MassCorner).RefLine4;
                                    iv.Line1.Shape = Building.Shapes.IndexOf(rect4);
                                    break;
                            }
                        }
                        if (iv.Line2.Shape != -1 && Building.Shapes[iv.Line2.Shape] is MassCorner)
                        {
                            switch (iv.Line2.Line)
                            {
                                case 1:
                                    MassRectangle rect1 = (Building.Shapes[iv.Line2.Shape] as MassCorner).RefRect1;
                                    iv.Line2.Line = (Building.Shapes[iv.Line2.Shape] as MassCorner).RefLine1;
                                    iv.Line2.Shape = Building.Shapes.IndexOf(rect1);
                                    break;
                                case 2:
                                    MassRectangle rect2 = (Building.Shapes[iv.Line2.Shape] as MassCorner).RefRect2;
                                    iv.Line2.Line = (Building.Shapes[iv.Line2.Shape] as MassCorner).RefLine2;
                                    iv.Line2.Shape = Building.Shapes.IndexOf(rect2);
                                    break;
                                case 0:
                                    MassRectangle rect3 = (Building.Shapes[iv.Line2.Shape] as MassCorner).RefRect3;
                                    iv.Line2.Line = (Building.Shapes[iv.Line2.Shape] as MassCorner).RefLine3;
                                    iv.Line2.Shape = Building.Shapes.IndexOf(rect3);
                                    break;
                                case 3:
                                    MassRectangle rect4 = (Building.Shapes[iv.Line2.Shape] as MassCorner).RefRect4;
                                    iv.Line2.Line = (Building.Shapes[iv.Line2.Shape] as MassCorner).RefLine4;
                                    iv.Line2.Shape = Building.Shapes.IndexOf(rect4);
                                    break;
                            }
                        }
                    }
                    if (vi is StandaloneVertexInfo)
                    {
                        // if it's one of the corners, generate intersection vertex infomation
                        StandaloneVertexInfo sv = vi as StandaloneVertexInfo;
                        if (sv.Shape != -1 && Building.Shapes[sv.Shape] is MassCorner)
                        {
                            // A corner vertex becomes the crossing of the two referenced rectangle
                            // sides that meet there. Vertex 2 uses Ref1 and Ref2, 0 uses Ref3 and
                            // Ref4, 1 uses Ref1 and Ref3, and 3 uses Ref2 and Ref4.
                            switch (sv.Vertex)
                            {
                                case 2:
                                    MassCorner mc2 = Building.Shapes[sv.Shape] as MassCorner;
                                    IntersectVertexInfo ivi2 = new IntersectVertexInfo(new LineInfo(Building.Shapes.IndexOf(mc2.RefRect1), mc2.RefLine1), new LineInfo(Building.Shapes.IndexOf(mc2.RefRect2), mc2.RefLine2));
                                    toReplace.Add(new Tuple<int, IntersectVertexInfo>(bi.VertexInfos.IndexOf(vi), ivi2));
                                    break;
                                case 0:
                                    MassCorner mc0 = Building.Shapes[sv.Shape] as MassCorner;
                                    IntersectVertexInfo ivi0 = new IntersectVertexInfo(new LineInfo(Building.Shapes.IndexOf(mc0.RefRect3), mc0.RefLine3), new LineInfo(Building.Shapes.IndexOf(mc0.RefRect4), mc0.RefLine4));
                                    toReplace.Add(new Tuple<int, IntersectVertexInfo>(bi.VertexInfos.IndexOf(vi), ivi0));
                                    break;
                                case 1:
                                    MassCorner mc1 = Building.Shapes[sv.Shape] as MassCorner;
                                    IntersectVertexInfo ivi1 = new IntersectVertexInfo(new LineInfo(Building.Shapes.IndexOf(mc1.RefRect1), mc1.RefLine1), new LineInfo(Building.Shapes.IndexOf(mc1.RefRect3), mc1.RefLine3));
                                    toReplace.Add(new Tuple<int, IntersectVertexInfo>(bi.VertexInfos.IndexOf(vi), ivi1));
                                    break;
                                case 3:
                                    MassCorner mc3 = Building.Shapes[sv.Shape] as MassCorner;
                                    IntersectVertexInfo ivi3 = new IntersectVertexInfo(new LineInfo(Building.Shapes.IndexOf(mc3.RefRect2), mc3.RefLine2), new LineInfo(Building.Shapes.IndexOf(mc3.RefRect4), mc3.RefLine4));
                                    toReplace.Add(new Tuple<int, IntersectVertexInfo>(bi.VertexInfos.IndexOf(vi), ivi3));
                                    break;
                            }
                        }
                    }
                }

                // Each replacement keeps the position of the vertex it replaces, so VertexInfos
                // stays aligned with the boundary points.
                foreach (var item in toReplace)
                {
                    bi.VertexInfos[item.Item1] = item.Item2;
                }

                // Edges lying on a corner are redirected to the rectangle side they refer to,
                // using the same table as the intersection vertices.
                foreach (LineInfo li in bi.LineInfos)
                {
                    if (li.Shape != -1 && Building.Shapes[li.Shape] is MassCorner)
                    {
                        switch (li.Line)
                        {
                            case 1:
                                MassRectangle rect1 = (Building.Shapes[li.Shape] as MassCorner).RefRect1;
                                li.Line = (Building.Shapes[li.Shape] as MassCorner).RefLine1;
                                li.Shape = Building.Shapes.IndexOf(rect1);
                                break;
                            case 2:
                                MassRectangle rect2 = (Building.Shapes[li.Shape] as MassCorner).RefRect2;
                                li.Line = (Building.Shapes[li.Shape] as MassCorner).RefLine2;
                                li.Shape = Building.Shapes.IndexOf(rect2);
                                break;
                            case 0:
                                MassRectangle rect3 = (Building.Shapes[li.Shape] as MassCorner).RefRect3;
                                li.Line = (Building.Shapes[li.Shape] as MassCorner).RefLine3;
                                li.Shape = Building.Shapes.IndexOf(rect3);
                                break;
                            case 3:
                                MassRectangle rect4 = (Building.Shapes[li.Shape] as MassCorner).RefRect4;
                                li.Line = (Building.Shapes[li.Shape] as MassCorner).RefLine4;
                                li.Shape = Building.Shapes.IndexOf(rect4);
                                break;
                        }
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// The base of the two vertex kinds. Vertex and HalfEdge branch on IsIntersect and cast to
        /// the concrete type.
        /// </summary>
        protected internal abstract class VertexInfo
        {
            protected VertexInfo()
            {
            }

            public bool IsIntersect
            {
                get { return this is IntersectVertexInfo; }
            }
        }

        /// <summary>
        /// A vertex tied to a single shape: Vertex is the corner index 0 to 3. Shape -1 means the
        /// point is fixed and contributes only constants.
        /// </summary>
        protected internal class StandaloneVertexInfo : VertexInfo
        {
            public int Shape { get; set; }
            public int Vertex { get; set; }

            public StandaloneVertexInfo(int shape, int vertex)
            {
                this.Shape = shape;
                this.Vertex = vertex;
            }
        }

        /// <summary>
        /// A vertex formed by two crossing sides: Line1 is the side of the edge arriving at the
        /// vertex and Line2 the side of the edge leaving it. Either may have shape -1, meaning that
        /// edge is the fixed boundary.
        /// </summary>
        protected internal class IntersectVertexInfo : VertexInfo
        {
            public LineInfo Line1 { get; set; }
            public LineInfo Line2 { get; set; }

            public IntersectVertexInfo(LineInfo li1, LineInfo li2)
            {
                this.Line1 = li1;
                this.Line2 = li2;
            }
        }

        /// <summary>
        /// Identifies side Line (0 to 3) of shape Shape. Line -1 marks an edge with no matching
        /// side.
        /// </summary>
        protected internal class LineInfo
        {
            public int Shape { get; set; }
            public int Line { get; set; }

            public LineInfo(int shape, int line)
            {
                this.Shape = shape;
                this.Line = line;
            }

            /// <summary>
            /// Sin and Cos give the unit direction of side Line for a shape rotated by angle, each
            /// side turned a further quarter turn. Example: side 1 at angle 0 gives (Cos, Sin) =
            /// (0, 1). Any other Line gives (0, 0).
            /// </summary>
            public double Sin(double angle)
            {
                switch (Line)
                {
                    case 0: return Math.Sin(angle);
                    case 1: return Math.Cos(angle);
                    case 2: return -Math.Sin(angle);
                    case 3: return -Math.Cos(angle);
                    default: return 0;
                }
            }

            public double Cos(double angle)
            {
                switch (Line)
                {
                    case 0: return Math.Cos(angle);
                    case 1: return -Math.Sin(angle);
                    case 2: return -Math.Cos(angle);
                    case 3: return Math.Sin(angle);
                    default: return 0;
                }
            }
        }

        /// <summary>
        /// LineInfos[i] is edge i and VertexInfos[i] is point i, both as long as the polygon's
        /// point array.
        /// </summary>
        protected internal class BoundaryInfo
        {
            public List<LineInfo> LineInfos { get; protected set; }
            public List<VertexInfo> VertexInfos { get; protected set; }

            public BoundaryInfo()
            {
                LineInfos = new List<LineInfo>();
                VertexInfos = new List<VertexInfo>();
            }
        }

        /// <summary>
        /// Calculates the coordinate expressions of a boundary vertex in terms of the shape variables.
        /// </summary>
        /// <param name="vi">The VertexInfo indicating the type of this vertex.</param>
        /// <param name="pt">The boundary vertex.</param>
        /// <param name="ptPrev">The boundary vertex before this one.</param>
        /// <param name="ptNext">The boundary vertex after this one.</param>
        protected internal Tuple<QuadraticExpression, QuadraticExpression> Vertex(VertexInfo vi, PointF pt, PointF ptPrev, PointF ptNext)
        {
            // Each shape owns variable indices shape*4 + 0..3, matching X, Y, Size1 and Size2 in
            // the R terms below. Example: shape 3's Size1 is variable 3 << 2 | 2 = 14.
            QuadraticExpression x = null;
            QuadraticExpression y = null;

            if (vi.IsIntersect)
            {
                IntersectVertexInfo iv = vi as IntersectVertexInfo;

                // The arriving edge is fixed, so its direction is taken from the actual points
                // ptPrev to pt; only the leaving side moves with the shape.
                if (iv.Line1.Shape == -1)
                {
                    // intersects on the side, previous edge is the boundary
                    x = new QuadraticExpression(4);
                    y = new QuadraticExpression(4);

                    for (int j = 0; j < 4; j++)
                    {
                        x.VariableIndices[j] = iv.Line2.Shape << 2 | j;
                        y.VariableIndices[j] = iv.Line2.Shape << 2 | j;
                    }

                    var r = Building.Shapes[iv.Line2.Shape] as MassRectangle;

                    // Line 1
                    double dx = pt.X - ptPrev.X;
                    // The unit direction of the fixed edge; a zero-length edge (pt equal to
                    // ptPrev) gives d = 0.
                    double dy = pt.Y - ptPrev.Y;
                    double d = Math.Sqrt(dx * dx + dy * dy);
                    double sin1 = dy / d;
                    double cos1 = dx / d;
                    double sin2 = iv.Line2.Sin(r.Rotation);
                    double cos2 = iv.Line2.Cos(r.Rotation);
                    // denom equals sin(theta1 - theta2), which is zero for parallel lines.
                    // Example: a vertical fixed edge against side 0 of an unrotated rectangle
                    // gives 1*1 - 0*0 = 1.
                    double denom = sin1 * cos2 - cos1 * sin2;

                    // degenerated case
                    if (Math.Abs(denom) < Settings.NumericThreshold)
                    {
                        // A null vertex is dropped by Area and skipped as an edge start by
                        // Perimeter.
                        return null;
                    }

                    x.Expression.Q[0] = -cos1 * sin2 / denom;
                    x.Expression.Q[1] = cos1 * cos2 / denom;
                    y.Expression.Q[0] = -sin1 * sin2 / denom;
                    y.Expression.Q[1] = sin1 * cos2 / denom;
                    // Index 3 - (Line & 1) picks Size2 for sides 0 and 2 and Size1 for sides 1 and
                    // 3. The 1/2 factor reflects a side lying half a size from the shape centre.
                    x.Expression.Q[3 - (iv.Line2.Line & 1)] = -cos1 / 2 / denom;
                    y.Expression.Q[3 - (iv.Line2.Line & 1)] = -sin1 / 2 / denom;
                    // R is set so the expression evaluates exactly to pt at the current shape
                    // values; only the change caused by moving variables comes from the
                    // coefficients.
                    x.Expression.R = pt.X - x.Expression.Q[0] * r.X - x.Expression.Q[1] * r.Y - x.Expression.Q[2] * r.Size1 - x.Expression.Q[3] * r.Size2;
                    y.Expression.R = pt.Y - y.Expression.Q[0] * r.X - y.Expression.Q[1] * r.Y - y.Expression.Q[2] * r.Size1 - y.Expression.Q[3] * r.Size2;
                }
                else if (iv.Line2.Shape == -1)
                {
                    // intersects on the side, next edge is the boundary
                    x = new QuadraticExpression(4);
                    y = new QuadraticExpression(4);

                    for (int j = 0; j < 4; j++)
                    {
                        x.VariableIndices[j] = iv.Line1.Shape << 2 | j;
                        y.VariableIndices[j] = iv.Line1.Shape << 2 | j;
                    }

                    var r = Building.Shapes[iv.Line1.Shape] as MassRectangle;

                    // Mirror of the case above: the leaving edge is fixed and its direction comes
                    // from pt to ptNext, while the arriving side belongs to the shape.
                    double dx = ptNext.X - pt.X;
                    double dy = ptNext.Y - pt.Y;
                    double d = Math.Sqrt(dx * dx + dy * dy);
                    double sin1 = iv.Line1.Sin(r.Rotation);
                    double cos1 = iv.Line1.Cos(r.Rotation);
                    double sin2 = dy / d;
                    double cos2 = dx / d;
                    double denom = sin1 * cos2 - cos1 * sin2;

                    if (Math.Abs(denom) < Settings.NumericThreshold)
                    {
                        return null;
                    }

                    x.Expression.Q[0] = sin1 * cos2 / denom;
                    x.Expression.Q[1] = -cos1 * cos2 / denom;
                    y.Expression.Q[0] = sin1 * sin2 / denom;
                    y.Expression.Q[1] = -cos1 * sin2 / denom;
                    x.Expression.Q[3 - (iv.Line1.Line & 1)] = cos2 / 2 / denom;
                    y.Expression.Q[3 - (iv.Line1.Line & 1)] = sin2 / 2 / denom;
                    x.Expression.R = pt.X - x.Expression.Q[0] * r.X - x.Expression.Q[1] * r.Y - x.Expression.Q[2] * r.Size1 - x.Expression.Q[3] * r.Size2;
                    y.Expression.R = pt.Y - y.Expression.Q[0] * r.X - y.Expression.Q[1] * r.Y - y.Expression.Q[2] * r.Size1 - y.Expression.Q[3] * r.Size2;
                }
                else
                {
                    // intersect, two rectangles
                    x = new QuadraticExpression(8);
                    y = new QuadraticExpression(8);

                    // Variables 0-3 belong to Line1's shape and 4-7 to Line2's shape. If both
                    // sides are on the same shape, the two blocks repeat the same indices.
                    for (int j = 0; j < 4; j++)
                    {
                        x.VariableIndices[j] = iv.Line1.Shape << 2 | j;
                        y.VariableIndices[j] = iv.Line1.Shape << 2 | j;
                        x.VariableIndices[j | 4] = iv.Line2.Shape << 2 | j;
                        y.VariableIndices[j | 4] = iv.Line2.Shape << 2 | j;
                    }

                    MassShape r1 = Building.Shapes[iv.Line1.Shape];
                    MassShape r2 = Building.Shapes[iv.Line2.Shape];

                    double sin1 = iv.Line1.Sin(r1.Rotation);
                    double cos1 = iv.Line1.Cos(r1.Rotation);
                    double sin2 = iv.Line2.Sin(r2.Rotation);
                    double cos2 = iv.Line2.Cos(r2.Rotation);
                    double denom = sin1 * cos2 - cos1 * sin2;

                    if (Math.Abs(denom) < Settings.NumericThreshold)
                    {
                        return null;
                    }

                    // These coefficients solve the two side lines for their crossing, each line
                    // moving with its shape's centre and half-size. No constant R is set in this
                    // branch.
                    x.Expression.Q[0] = sin1 * cos2 / denom;
                    x.Expression.Q[1] = -cos1 * cos2 / denom;
                    x.Expression.Q[4] = -cos1 * sin2 / denom;
                    x.Expression.Q[5] = cos1 * cos2 / denom;
                    y.Expression.Q[0] = sin1 * sin2 / denom;
                    y.Expression.Q[1] = -cos1 * sin2 / denom;
                    y.Expression.Q[4] = -sin1 * sin2 / denom;
                    y.Expression.Q[5] = sin1 * cos2 / denom;
                    x.Expression.Q[3 - (iv.Line1.Line & 1)] = cos2 / 2 / denom;
                    y.Expression.Q[3 - (iv.Line1.Line & 1)] = sin2 / 2 / denom;
                    x.Expression.Q[7 - (iv.Line2.Line & 1)] = -cos1 / 2 / denom;
                    y.Expression.Q[7 - (iv.Line2.Line & 1)] = -sin1 / 2 / denom;
                }// of else, intersect case
            }
            else
            {
                StandaloneVertexInfo sv = vi as StandaloneVertexInfo;

                // A fixed boundary point: zero variables, just the point's coordinates as
                // constants.
                if (sv.Shape == -1)
                {
                    // standalone vertex belongs to the boundary
                    x = new QuadraticExpression(0);
                    x.Expression.R = pt.X;
                    y = new QuadraticExpression(0);
                    y.Expression.R = pt.Y;
                }
                else
                {
                    // standalone vertex belongs to a shape
                    x = new QuadraticExpression(4);
                    y = new QuadraticExpression(4);

                    for (int j = 0; j < 4; j++)
                    {
                        x.VariableIndices[j] = sv.Shape << 2 | j;
                        y.VariableIndices[j] = sv.Shape << 2 | j;
                    }

                    var r = Building.Shapes[sv.Shape] as MassRectangle;

                    double sin = Math.Sin(r.Rotation);
                    double cos = Math.Cos(r.Rotation);
                    // The corner signs in the shape's local axes are 0 = (-,-), 1 = (+,-), 2 =
                    // (+,+) and 3 = (-,+).
                    int signX = 0, signY = 0;
                    switch (sv.Vertex)
                    {
                        case 0:
                            {
                                signX = -1;
                                signY = -1;
                                break;
                            }
                        case 1:
                            {
                                signX = 1;
                                signY = -1;
                                break;
                            }
                        case 2:
                            {
                                signX = 1;
                                signY = 1;
                                break;
                            }
                        case 3:
                            {
                                signX = -1;
                                signY = 1;
                                break;
                            }
                    }

                    // The corner is the centre plus the local offset (signX*Size1/2,
                    // signY*Size2/2) rotated by Rotation. Example: rotation 0, corner 2, X=10,
                    // Y=5, Size1=4, Size2=2 gives (12, 6) and R = pt.X - 12.
                    x.Expression.Q[0] = 1;
                    x.Expression.Q[1] = 0;
                    x.Expression.Q[2] = signX * cos / 2;
                    x.Expression.Q[3] = -signY * sin / 2;
                    x.Expression.R = pt.X - (x.Expression.Q[0] * r.X + x.Expression.Q[1] * r.Y + x.Expression.Q[2] * r.Size1 + x.Expression.Q[3] * r.Size2);

                    // Residuals smaller than NumericAngleThreshold are zeroed so that points lying
                    // on the corner carry no constant offset.
                    if (Math.Abs(x.Expression.R) < Settings.NumericAngleThreshold)
                    {
                        x.Expression.R = 0;
                    }

                    y.Expression.Q[0] = 0;
                    y.Expression.Q[1] = 1;
                    y.Expression.Q[2] = signX * sin / 2;
                    y.Expression.Q[3] = signY * cos / 2;
                    y.Expression.R = pt.Y - (y.Expression.Q[0] * r.X + y.Expression.Q[1] * r.Y + y.Expression.Q[2] * r.Size1 + y.Expression.Q[3] * r.Size2);

                    if (Math.Abs(y.Expression.R) < Settings.NumericAngleThreshold)
                    {
                        y.Expression.R = 0;
                    }
                }// of else, standalone vertex belongs to shape
            }//of else, standalone vertex

            return new Tuple<QuadraticExpression, QuadraticExpression>(x, y);
        }

        /// <summary>
        /// Returns the length of half an edge measured along side li. For an edge from vertex A to
        /// vertex B with side midpoint M, the first half is the projection of M-A and the second
        /// half that of B-M, so their sum is the projected edge length. The result uses only the
        /// vertex coefficients, not their constants.
        /// </summary>
        protected internal QuadraticExpression HalfEdge(LineInfo li, VertexInfo vi, Tuple<QuadraticExpression, QuadraticExpression> vertex, LineInfo liOther, bool firstHalf)
        {
            // Edges are aligned horizontally, but vertices are in the Shape's local coordinate.
            QuadraticExpression x = null;
            // sin and cos are the unit direction of side li for its shape's rotation.
            MassShape s = Building.Shapes[li.Shape];
            double sin = li.Sin(s.Rotation);
            double cos = li.Cos(s.Rotation);

            if (vi.IsIntersect)
            {
                // Edge on intersection is aligned to vertex (of translated rotation), with its other end at intersection
                // HalfEdgeX = (vertex.X - intersection.X) * cos[i] + (vertex.Y - intersection.Y) * sin[i];
                // HalfEdgeY = 0;
                x = new QuadraticExpression(8);

                for (int j = 0; j < 4; j++)
                {
                    x.VariableIndices[j] = li.Shape << 2 | j;
                    x.VariableIndices[4 | j] = liOther.Shape << 2 | j;
                }

                // The vertex's variable blocks are ordered (previous side, this side), so the
                // blocks are swapped to put li's variables first. Adding cos and sin to X and Y
                // adds li's centre, giving (centre - vertex) projected on the side.
                if (firstHalf)
                {
                    for (int j = 0; j < 4; j++)
                    {
                        x.Expression.Q[j] = -vertex.Item1.Expression.Q[4 | j] * cos - vertex.Item2.Expression.Q[4 | j] * sin;
                        x.Expression.Q[4 | j] = -vertex.Item1.Expression.Q[j] * cos - vertex.Item2.Expression.Q[j] * sin;
                    }
                    x.Expression.Q[0] += cos;
                    x.Expression.Q[1] += sin;
                }
                else
                {
                    // At the end vertex the blocks are already ordered (this side, next side), so
                    // no swap is needed. Subtracting cos and sin on X and Y gives (vertex -
                    // centre) projected on the side.
                    for (int j = 0; j < 4; j++)
                    {
                        x.Expression.Q[j] = (vertex.Item1.Expression.Q[j] * cos + vertex.Item2.Expression.Q[j] * sin);
                        x.Expression.Q[4 | j] = (vertex.Item1.Expression.Q[4 | j] * cos + vertex.Item2.Expression.Q[4 | j] * sin);
                    }
                    x.Expression.Q[0] -= cos;
                    x.Expression.Q[1] -= sin;
                }
            }
            else
            {
                var svi = vi as StandaloneVertexInfo;
                // When the edge starts or ends at a corner of its own shape, each half is half the
                // side length.
                if (li.Shape == svi.Shape)
                {
                    // Edge on a standalone vertex in the same shape is the same as edge
                    // HalfEdgeX = 0.5;
                    // HalfEdgeY = 0;
                    x = new QuadraticExpression(4);
                    for (int j = 0; j < 4; j++)
                    {
                        x.VariableIndices[j] = li.Shape << 2 | j;
                    }
                    // Even sides run along Size1 and odd sides along Size2. Example: side 2 gives
                    // 0.5*Size1 for each half.
                    x.Expression.Q[((li.Line & 1) == 0 ? 2 : 3)] = 0.5f;
                }
                else
                {
                    // Edge on a standalone vertex is aligned to vertex (of translated rotation).
                    x = new QuadraticExpression(8);
                    for (int j = 0; j < 4; j++)
                    {
                        x.VariableIndices[j] = li.Shape << 2 | j;
                        x.VariableIndices[4 | j] = svi.Shape << 2 | j;
                    }
                    // The corner belongs to another shape. The half is the projected distance
                    // between the two centres (sign set by which half) plus half of that corner
                    // shape's Size1 or Size2, chosen by corner parity and half.
                    int sign = firstHalf ? 1 : -1;
                    x.Expression.Q[0] = sign * cos;
                    x.Expression.Q[1] = sign * sin;
                    x.Expression.Q[4] = -sign * cos;
                    x.Expression.Q[5] = -sign * sin;
                    if (firstHalf)
                    {
                        x.Expression.Q[((svi.Vertex & 1) == 0 ? 6 : 7)] = 0.5F;
                    }
                    else
                    {
                        x.Expression.Q[((svi.Vertex & 1) == 0 ? 7 : 6)] = 0.5F;
                    }
                }
            }

            return x;
        }

        /// <summary>
        /// Adds the areas of all polygons. Each polygon's result is subtracted because the helper
        /// returns the negated signed shoelace area.
        /// </summary>
        public QuadraticExpression Area()
        {
            // the area covered by the boundary
            QuadraticExpression aBound = new QuadraticExpression(0);

            for (int i = 0; i < this.Infos.Count; i++)
            {
                var a = this.Area(this.Infos[i], Boundary.Item1[i]);
                // Example: unit square (0,0),(1,0),(1,1),(0,1) gives -1 from the helper, so +1
                // here. A polygon traversed the other way gives the opposite sign.
                aBound -= a;
            }

            return aBound;
        }

        /// <summary>
        /// Builds every vertex expression for one polygon, then applies the shoelace formula.
        /// Multiplying two vertex expressions is what makes the result quadratic.
        /// </summary>
        protected internal QuadraticExpression Area(BoundaryInfo bi, PointF[] pts)
        {
            QuadraticExpression aBound = new QuadraticExpression(0);

            List<Tuple<QuadraticExpression, QuadraticExpression>> lv = new List<Tuple<QuadraticExpression, QuadraticExpression>>();

            for (int i = 0; i < bi.VertexInfos.Count; i++)
            {
                // The previous and next points wrap around, so point 0's predecessor is the last
                // point.
                Tuple<QuadraticExpression, QuadraticExpression> v = this.Vertex(bi.VertexInfos[i], pts[i], pts[(i + pts.Length - 1) % pts.Length], pts[(i + 1) % pts.Length]);
                // Degenerate vertices, from nearly parallel crossing lines, are left out, and the
                // polygon connects their neighbours directly.
                if (v != null)
                {
                    lv.Add(v);
                }
            }

            // covered by the boundary
            for (int i = 0; i < lv.Count; i++)
            {
                Tuple<QuadraticExpression, QuadraticExpression> v = lv[i];
                Tuple<QuadraticExpression, QuadraticExpression> v2 = lv[(i + 1) % lv.Count];
                // Trapezoid form of the shoelace sum: (x_i + x_next)*(y_i - y_next)/2 summed over
                // the vertices still present.
                aBound += (v.Item1 + v2.Item1) * (v.Item2 - v2.Item2) / 2;
            }

            return aBound;
        }

        /// <summary>
        /// Adds the perimeters of all polygons. withHeight scales each edge by its shape's floor
        /// count, and closed decides whether the last line entry counts.
        /// </summary>
        public QuadraticExpression Perimeter(bool withHeight = false, bool closed = true)
        {
            // the perimiter of the boundary
            QuadraticExpression lBound = new QuadraticExpression(0);

            for (int i = 0; i < this.Infos.Count; i++)
            {
                var a = this.Perimeter(this.Infos[i], Boundary.Item1[i], withHeight, closed);
                lBound += a;
            }

            return lBound;
        }

        /// <summary>
        /// Each edge i is the first half measured from vertex i plus the second half measured to
        /// the next non-null vertex, both along side LineInfos[i].
        /// </summary>
        protected internal QuadraticExpression Perimeter(BoundaryInfo bi, PointF[] pts, bool withHeight, bool closed)
        {
            // the perimiter of the boundary
            QuadraticExpression lBound = new QuadraticExpression(0);
            List<Tuple<QuadraticExpression, QuadraticExpression>> lv = new List<Tuple<QuadraticExpression, QuadraticExpression>>();

            for (int i = 0; i < bi.VertexInfos.Count; i++)
            {
                // Null vertices are kept here so that lv[i] stays aligned with LineInfos[i] and
                // VertexInfos[i].
                Tuple<QuadraticExpression, QuadraticExpression> v = this.Vertex(bi.VertexInfos[i], pts[i], pts[(i + pts.Length - 1) % pts.Length], pts[(i + 1) % pts.Length]);
                lv.Add(v);
            }

            // With closed false the last line entry is skipped. For an open boundary that entry is
            // the sentinel added in AnalyseBoundary.
            for (int i = 0; i < (closed ? bi.LineInfos.Count : bi.LineInfos.Count - 1); i++)
            {
                if (lv[i] != null)
                {
                    // Reached only for an open boundary measured with closed true: the closing
                    // segment from the last point to the first is added as a constant length.
                    if (!this.IsClosed && i == bi.LineInfos.Count - 1)
                    {
                        // open boundary, last line only indicate last vertex, with coordinates a constant
                        QuadraticExpression lLen = new QuadraticExpression(0);
                        lLen.Expression.R = new MassLine(pts[0], pts[pts.Length - 1]).Length;
                        lBound += lLen;
                    }
                    else
                    {
                        QuadraticExpression lLeft = this.HalfEdge(bi.LineInfos[i], bi.VertexInfos[i], lv[i], bi.LineInfos[(i + bi.LineInfos.Count - 1) % bi.LineInfos.Count], true);
                        int j = (i + 1) % lv.Count;
                        // Skips degenerate vertices. The search always ends because lv[i] itself
                        // is non-null.
                        while (lv[j] == null)
                        {
                            j = (j + 1) % lv.Count;
                        }
                        // The second half is measured at vertex j against side j, matching the
                        // (this side, next side) order expected by HalfEdge's second-half branch.
                        QuadraticExpression lRight = this.HalfEdge(bi.LineInfos[i], bi.VertexInfos[j], lv[j], bi.LineInfos[j], false);

                        if (withHeight)
                        {
                            // Scales the edge length by the floor count of the shape the edge lies
                            // on.
                            lBound += (lLeft + lRight) * Building.Shapes[bi.LineInfos[i].Shape].Floors;
                        }
                        else
                        {
                            lBound += (lLeft + lRight);
                        }
                    }
                }
            }

            return lBound;
        }
    }
}
