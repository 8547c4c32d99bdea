/*
 * Computes gradients of building scores with respect to each rectangle's centre X, Y, Size1 and
 * Size2, held at index shape*4 to shape*4+3, and steps the shapes along them.
 * FindRelatedRectangles matches boundary edges to rectangle sides, CalVertexCoeff makes each
 * corner linear in the parameters, and these build a quadratic area form and a linear perimeter
 * form. The Cal*Gradient methods evaluate those forms for courtyard, surface-to-volume and
 * area-ratio scores. The *Step wrappers normalise the gradient, scale it by step and apply it,
 * while OptimizeAllStep blends several gradients and solves a quadratic program. MedialAxis
 * measures the widest clear span and can constrain it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProceduralMass.Mass;
using System.Drawing;
using ProceduralMass.Mass.Shape;
using ProceduralMass.Utility.Geometry;
using ProceduralMass.Utility;
using ProceduralMass.Common;
using ProceduralMass.Optimization;

namespace ProceduralMass.Variation
{
    /// <summary>
    /// Keeps no state besides Building and MASize; every call rebuilds boundaries and coefficients
    /// from the current shapes, so results always reflect shape changes made between calls.
    /// </summary>
    public class GradientOptimizer
    {
        /// <summary>
        /// Describes a corner of a traced boundary: either a rectangle's own corner
        /// (StandaloneVertexInfo) or the crossing of sides from two different rectangles
        /// (IntersectVertexInfo). IsIntersect selects which coefficient layout CalVertexCoeff
        /// produces, 8 entries or 16.
        /// </summary>
        abstract class VertexInfo
        {
            public bool IsIntersect { get { return this is IntersectVertexInfo; } }
        }

        /// <summary>
        /// Shape is an index into Building.Shapes and Vertex the corner number 0..3, where corner k
        /// is the start of side k, so side k runs from corner k to corner (k + 1) % 4.
        /// </summary>
        class StandaloneVertexInfo : VertexInfo
        {
            public int Shape { get; set; }
            public int Vertex { get; set; }
            public StandaloneVertexInfo(int shape, int vertex)
            {
                Shape = shape;
                Vertex = vertex;
            }
        }

        /// <summary>
        /// Line1 is the side the boundary follows before the corner and Line2 the side after it, as
        /// FindRelatedRectangles builds them; CalVertexCoeff's first parameter block belongs to
        /// Line1.Shape and the second to Line2.Shape.
        /// </summary>
        class IntersectVertexInfo : VertexInfo
        {
            public LineInfo Line1 { get; set; }
            public LineInfo Line2 { get; set; }
            public IntersectVertexInfo(LineInfo li1, LineInfo li2)
            {
                Line1 = li1;
                Line2 = li2;
            }
        }

        /// <summary>
        /// Identifies side Line (0..3) of rectangle Shape. Sin and Cos give that side's unit
        /// direction: the rectangle's rotation plus Line quarter turns, so side 0 points along the
        /// rotation and side 1 is a quarter turn on.
        /// </summary>
        class LineInfo
        {
            public int Shape { get; set; }
            public int Line { get; set; }
            public LineInfo(int shape, int line)
            {
                Shape = shape;
                Line = line;
            }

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
        /// One traced boundary: LineInfos[k] is the rectangle side under boundary edge k and
        /// VertexInfos[k] is the corner at the start of that edge, so edge k spans VertexInfos[k]
        /// to VertexInfos[k + 1], wrapping for closed loops.
        /// </summary>
        class BoundaryInfo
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
        /// Full width of the widest clear span found by MedialAxis, twice the winning half-gap; 0
        /// until MedialAxis runs, and MedialAxis sets it to 0 when no crossing qualifies.
        /// </summary>
        public float MASize = 0;

        /// <summary>
        /// Must be assigned before any method runs. Its shapes define the parameter vector, whose
        /// length is Shapes.Count * 4 with layout shape*4 + {0: X, 1: Y, 2: Size1, 3: Size2},
        /// shared by every coefficient array here.
        /// </summary>
        public MassBuilding Building { get; set; }

        /// <summary>
        /// Takes one ascent step on the courtyard score: the gradient is divided by its Euclidean
        /// norm and multiplied by step, so a nonzero gradient moves the parameter vector by exactly
        /// step. A zero gradient returns without change. Example: gradient (3, 4) has norm 5,
        /// giving delta (0.6·step, 0.8·step).
        /// </summary>
        public void OptimizeCourtyardStep(List<PointF> courtyard, bool ishole, float step, float goal)
        {
            double[] result = OptimizeCourtyardStep(courtyard, ishole);
            double square = 0;
            for (int i = 0; i < result.Length; i++)
            {
                square += result[i] * result[i];
            }

            square = Math.Sqrt(square);
            if (square == 0)
            {
                return;
            }

            for (int i = 0; i < result.Length; i++)
            {
                result[i] /= square;
            }

            double[] delta = new double[result.Length];
            for (int i = 0; i < delta.Length; i++)
            {
                delta[i] = step * result[i];
            }
            // ApplyValue adds the delta in place to each shape's parameters.
            ApplyValue(delta);
        }

        /// <summary>
        /// Returns the gradient of the courtyard score area/perimeter² for one outline. Edges are
        /// matched to rectangle sides, corners become linear in the parameters, each edge length is
        /// split into two halves that are each linear in the parameters, and CalCourtyardGradient
        /// combines the quadratic area form and linear perimeter form at the current values.
        /// </summary>
        public double[] OptimizeCourtyardStep(List<PointF> courtyard, bool ishole)
        {
            CalCurrentCourtyardValue(courtyard, ishole);
            // With ishole true the outline is a closed loop with as many edges as points;
            // otherwise it is an open chain of Count - 1 edges plus one extra corner, so
            // VertexInfos has courtyard.Count entries in both cases.
            var boundary = FindRelatedRectangles(courtyard, ishole);
            // Coefficients stay in VertexInfos order so vertexCoeff[k] pairs with VertexInfos[k]
            // in CalAreaCoeff and ExpandVertexCoeff.
            List<double[]> vertexCoeff = new List<double[]>();
            for (int i = 0; i < boundary.VertexInfos.Count; i++)
            {
                vertexCoeff.Add(CalVertexCoeff(boundary.VertexInfos[i]));
            }
            // Each edge adds two entries, its first half (start corner to the side's midpoint)
            // then its second half (midpoint to end corner), so lineCoeff[2k] and lineCoeff[2k +
            // 1] belong to edge k, the layout CalPerimterCoeff reads.
            List<double[]> lineCoeff = new List<double[]>();
            for (int i = 0; i < boundary.LineInfos.Count; i++)
            {
                // The start corner of edge i is VertexInfos[i]; a crossing corner is measured by
                // projecting its coefficients onto the side, a rectangle corner by the overload
                // that uses side sizes.
                if (boundary.VertexInfos[i].IsIntersect)
                {
                    lineCoeff.Add(CalLineCoeff(boundary.LineInfos[i], boundary.LineInfos[(i + boundary.LineInfos.Count - 1) % boundary.LineInfos.Count], vertexCoeff[i], true));
                }
                else
                {
                    lineCoeff.Add(CalLineCoeff(boundary.LineInfos[i], (boundary.VertexInfos[i] as StandaloneVertexInfo), true));
                }
                // The end corner is VertexInfos[i + 1], wrapping to VertexInfos[0] for the last
                // edge of a closed loop; an open chain has one more corner than edges, so i + 1
                // stays in range there.
                if (boundary.VertexInfos[(i + 1) % boundary.VertexInfos.Count].IsIntersect)
                {
                    lineCoeff.Add(CalLineCoeff(boundary.LineInfos[i], boundary.LineInfos[(i + 1) % boundary.LineInfos.Count], vertexCoeff[(i + 1) % vertexCoeff.Count], false));
                }
                else
                {
                    // courtyard.Count equals the corner count in both the closed and open cases,
                    // so this modulus wraps the same way as the one above.
                    lineCoeff.Add(CalLineCoeff(boundary.LineInfos[i], (boundary.VertexInfos[(i + 1) % courtyard.Count] as StandaloneVertexInfo), false));
                }
            }
            // The perimeter form is weighted by each side's Floors (third argument true), the same
            // weighting CalCurrentCourtyardValue uses.
            double[,] areaCoeff = CalAreaCoeff(vertexCoeff, boundary.VertexInfos);
            double[] periCoeff = CalPerimterCoeff(lineCoeff, boundary.LineInfos, true);
            double[] result = CalCourtyardGradient(areaCoeff, periCoeff);
            return result;
        }

        /// <summary>
        /// Scores an outline as area divided by perimeter squared, where each edge length is
        /// multiplied by the Floors of the rectangle its side was matched to, so taller walls weigh
        /// more. The area is Area.CalArea with its sign flipped, and an open chain leaves out the
        /// closing edge. Example: a 10 × 10 closed outline whose negated area is 100, on 2-floor
        /// shapes, gives 100 / 80² = 0.015625.
        /// </summary>
        public double CalCurrentCourtyardValue(List<PointF> courtyard, bool ishole)
        {
            var boundary = FindRelatedRectangles(courtyard, ishole);
            double area = -Area.CalArea(courtyard.ToArray());
            double peri = 0;
            for (int i = 0; i < courtyard.Count() - (ishole ? 0 : 1); i++)
            {
                peri += new MassLine(courtyard[i], courtyard[(i + 1) % courtyard.Count()]).Length * Building.Shapes[boundary.LineInfos[i].Shape].Floors;
            }
            return area / peri / peri;
        }

        /// <summary>
        /// Matches each outline edge to one rectangle side and builds the corner list. An edge
        /// first takes the side with the longest overlap from MassLine.IntersectLine; zero-length
        /// overlaps never count since the comparison against 0 is strict, and ties keep the earlier
        /// shape and side. If nothing overlaps, one fallback pass picks the most nearly parallel
        /// side among those whose IsInside accepts both endpoints; if that also fails the LineInfo
        /// keeps shape and side -1.
        /// </summary>
        private BoundaryInfo FindRelatedRectangles(List<PointF> courtyard, bool ishole)
        {
            BoundaryInfo result = new BoundaryInfo();
            for (int i = 0; i < courtyard.Count() - (ishole ? 0 : 1); i++)
            {
                float maxIntersect = 0;
                int shapeIndex = -1, lineIndex = -1;
                for (int j = 0; j < Building.Shapes.Count; j++)
                {
                    var lines = Building.Shapes[j].GetLines();
                    for (int k = 0; k < 4; k++)
                    {
                        var line = lines[k];
                        var ri = MassLine.IntersectLine(line, new MassLine(courtyard[i], courtyard[(i + 1) % courtyard.Count]), false);
                        if (ri != null && ri.Length > maxIntersect)
                        {
                            maxIntersect = ri.Length;
                            shapeIndex = j;
                            lineIndex = k;
                        }
                    }
                }

                if (shapeIndex == -1)
                {
                    // maxDir starts at π, above any folded angle, so the first qualifying side is
                    // always taken.
                    float maxDir = (float)Math.PI;
                    for (int j = 0; j < Building.Shapes.Count; j++)
                    {
                        var lines = Building.Shapes[j].GetLines();
                        for (int k = 0; k < 4; k++)
                        {
                            var line = lines[k];
                            if (line.IsInside(courtyard[i]) && line.IsInside(courtyard[(i + 1) % courtyard.Count]))
                            {
                                // The direction difference is folded into [-π/2, π/2] and made
                                // absolute, giving the angle between the undirected lines in [0,
                                // π/2]. Example: side Dir 3.0 and edge Dir 0.1 give 2.9, folded to
                                // 2.9 − π ≈ −0.242, so 0.242.
                                float angle = (float)(line.Dir - new MassLine(courtyard[i], courtyard[(i + 1) % courtyard.Count]).Dir);
                                while (angle < -Math.PI / 2) angle += (float)Math.PI;
                                while (angle > Math.PI / 2) angle -= (float)Math.PI;
                                angle = (float)Math.Abs(angle);
                                if (angle < maxDir)
                                {
                                    maxDir = angle;
                                    shapeIndex = j;
                                    lineIndex = k;
                                }
                            }
                        }
                    }
                }

                result.LineInfos.Add(new LineInfo(shapeIndex, lineIndex));
            }

            // For an open chain the first corner is the start corner of the first side, since a
            // side's number is also the number of its starting corner.
            if (!ishole) result.VertexInfos.Add(new StandaloneVertexInfo(result.LineInfos.First().Shape, result.LineInfos.First().Line));
            // Between consecutive edges on the same rectangle the corner is that rectangle's own
            // corner, numbered by the following side; edges on different rectangles meet at a
            // crossing of their two sides. For an open chain the loop stops one short, so no
            // corner joins the last edge back to the first.
            for (int i = 0; i < result.LineInfos.Count - (ishole ? 0 : 1); i++)
            {
                if (result.LineInfos[i].Shape == result.LineInfos[(i + 1) % result.LineInfos.Count].Shape)
                {
                    result.VertexInfos.Add(new StandaloneVertexInfo(result.LineInfos[i].Shape, result.LineInfos[(i + 1) % result.LineInfos.Count].Line));
                }
                else
                {
                    result.VertexInfos.Add(new IntersectVertexInfo(result.LineInfos[i], result.LineInfos[(i + 1) % result.LineInfos.Count]));
                }
            }
            // The open chain ends at the end corner of its last side, corner (Line + 1) % 4; side
            // 3 wraps to corner 0.
            if (!ishole) result.VertexInfos.Add(new StandaloneVertexInfo(result.LineInfos.Last().Shape, (result.LineInfos.Last().Line + 1) % 4));

            // In a closed loop the loop above puts the corner after edge i at position i, so the
            // last one, between the final and first edges, is moved to the front to make
            // VertexInfos[k] the start of edge k.
            if (ishole)
            {
                var vi = result.VertexInfos.Last();
                result.VertexInfos.Remove(vi);
                result.VertexInfos.Insert(0, vi);
            }

            return result;
        }

        /// <summary>
        /// Builds the symmetric matrix S of a quadratic form where area = Σ_{i&lt;j} S[i,j]·p_i·p_j
        /// + Σ_i S[i,i]·p_i²/2, the weighting every Cal*Gradient method applies; S·p is then the
        /// area gradient. Corners are closed into a loop, last back to first, and each edge adds
        /// the shoelace term (x_i + x_{i+1})(y_i − y_{i+1})/2, whose product of two linear forms is
        /// an outer product of the x and y coefficient rows.
        /// </summary>
        double[,] CalAreaCoeff(List<double[]> vertexCoeff, List<VertexInfo> vis)
        {
            double[,] result = new double[Building.Shapes.Count * 4, Building.Shapes.Count * 4];
            for (int i = 0; i < vertexCoeff.Count; i++)
            {
                var vc1 = ExpandVertexCoeff(vertexCoeff[i], vis[i]);
                var vc2 = ExpandVertexCoeff(vertexCoeff[(i + 1) % vertexCoeff.Count], vis[(i + 1) % vertexCoeff.Count]);
                for (int j = 0; j < Building.Shapes.Count * 4; j++)
                {
                    for (int k = 0; k < Building.Shapes.Count * 4; k++)
                    {
                        result[j, k] += (vc1.Item1[j] + vc2.Item1[j]) * (vc1.Item2[k] - vc2.Item2[k]) / 2;
                    }
                }
            }
            // Each unordered pair is visited once and both cells receive M[i,j] + M[j,i]; the
            // diagonal becomes 2·M[i,i], which the /2 in the evaluators undoes. Example: M[0,1] =
            // 3 and M[1,0] = 1 give S[0,1] = S[1,0] = 4, the full cross coefficient of p0·p1.
            for (int i = 0; i < Building.Shapes.Count * 4; ++i)
            {
                for (int j = i; j < Building.Shapes.Count * 4; ++j)
                {
                    result[j, i] = result[i, j] = result[i, j] + result[j, i];
                }
            }
            return result;
        }

        /// <summary>
        /// Spreads a corner's compact coefficients over the full parameter vector: Item1 is the x
        /// row and Item2 the y row. A crossing fills both rectangles' slots (entries 0..7 for x,
        /// 8..15 for y, first four for Line1.Shape, next four for Line2.Shape); a rectangle corner
        /// fills only its own four. FindRelatedRectangles only makes a crossing between different
        /// shapes, so the two blocks never overwrite each other.
        /// </summary>
        Tuple<double[], double[]> ExpandVertexCoeff(double[] vertexCoeff, VertexInfo vi)
        {
            double[] coeff1 = new double[Building.Shapes.Count * 4], coeff2 = new double[Building.Shapes.Count * 4];
            if (vi.IsIntersect)
            {
                int index1 = (vi as IntersectVertexInfo).Line1.Shape;
                int index2 = (vi as IntersectVertexInfo).Line2.Shape;
                for (int i = 0; i < 4; i++)
                {
                    coeff1[index1 * 4 + i] = vertexCoeff[i];
                    coeff1[index2 * 4 + i] = vertexCoeff[i + 4];
                    coeff2[index1 * 4 + i] = vertexCoeff[i + 8];
                    coeff2[index2 * 4 + i] = vertexCoeff[i + 12];
                }
            }
            else
            {
                int index = (vi as StandaloneVertexInfo).Shape;
                for (int i = 0; i < 4; i++)
                {
                    coeff1[index * 4 + i] = vertexCoeff[i];
                    coeff2[index * 4 + i] = vertexCoeff[i + 4];
                }
            }
            return new Tuple<double[], double[]>(coeff1, coeff2);
        }

        /// <summary>
        /// Expresses a corner's x and y as linear functions of rectangle parameters at the current
        /// rotations. For a rectangle corner, x = X + d1·cos·Size1/2 − d2·sin·Size2/2 and y = Y +
        /// d1·sin·Size1/2 + d2·cos·Size2/2, entries 0..3 for x and 4..7 for y. For a crossing, the
        /// two sides' lines are intersected by Cramer's rule, giving 16 entries: x then y, each
        /// split into Line1's shape and Line2's shape.
        /// </summary>
        double[] CalVertexCoeff(VertexInfo vi)
        {
            double[] coeff;
            if (vi.IsIntersect)
            {
                coeff = new double[16];
                var li = vi as IntersectVertexInfo;
                var shp1 = Building.Shapes[li.Line1.Shape];
                var shp2 = Building.Shapes[li.Line2.Shape];
                var sine1 = li.Line1.Sin(shp1.Rotation);
                var cosine1 = li.Line1.Cos(shp1.Rotation);
                var sine2 = li.Line2.Sin(shp2.Rotation);
                var cosine2 = li.Line2.Cos(shp2.Rotation);
                // main is the 2×2 determinant, equal to sin(angle1 − angle2) for the two side
                // directions; it is zero when the sides are parallel.
                var main = sine1 * cosine2 - cosine1 * sine2;
                coeff[0] = sine1 * cosine2 / main;
                coeff[1] = -cosine1 * cosine2 / main;
                coeff[4] = -cosine1 * sine2 / main;
                coeff[5] = cosine1 * cosine2 / main;
                coeff[8] = sine1 * sine2 / main;
                coeff[9] = -cosine1 * sine2 / main;
                coeff[12] = -sine1 * sine2 / main;
                coeff[13] = sine1 * cosine2 / main;
                // Each side's line lies half a size from its centre: sides 0 and 2 are offset by
                // Size2/2 (entry 3), sides 1 and 3 by Size1/2 (entry 2). Opposite sides share a
                // formula because LineInfo.Sin and Cos already reverse their direction, and with
                // it the normal.
                switch (li.Line1.Line)
                {
                    case 0: coeff[3] = cosine2 / 2 / main; coeff[11] = sine2 / 2 / main; break;
                    case 1: coeff[2] = cosine2 / 2 / main; coeff[10] = sine2 / 2 / main; break;
                    case 2: coeff[3] = cosine2 / 2 / main; coeff[11] = sine2 / 2 / main; break;
                    case 3: coeff[2] = cosine2 / 2 / main; coeff[10] = sine2 / 2 / main; break;
                }
                switch (li.Line2.Line)
                {
                    case 0: coeff[7] = -cosine1 / 2 / main; coeff[15] = -sine1 / 2 / main; break;
                    case 1: coeff[6] = -cosine1 / 2 / main; coeff[14] = -sine1 / 2 / main; break;
                    case 2: coeff[7] = -cosine1 / 2 / main; coeff[15] = -sine1 / 2 / main; break;
                    case 3: coeff[6] = -cosine1 / 2 / main; coeff[14] = -sine1 / 2 / main; break;
                }
            }
            else
            {
                coeff = new double[8];
                var li = vi as StandaloneVertexInfo;
                var shp = Building.Shapes[li.Shape];
                var sine = Math.Sin(shp.Rotation);
                var cosine = Math.Cos(shp.Rotation);
                int dir1 = 0, dir2 = 0;
                // Corner signs follow the rectangle's local frame: corner 0 is (−,−), 1 (+,−), 2
                // (+,+), 3 (−,+), so side 0 from corner 0 to 1 runs along Size1 and side 1 along
                // Size2. Example: rotation 0, X = Y = 0, Size1 = 4, Size2 = 2 puts corner 2 at (2,
                // 1).
                switch (li.Vertex)
                {
                    case 0: dir1 = -1; dir2 = -1; break;
                    case 1: dir1 = 1; dir2 = -1; break;
                    case 2: dir1 = 1; dir2 = 1; break;
                    case 3: dir1 = -1; dir2 = 1; break;
                }
                coeff[0] = 1;
                coeff[1] = 0;
                coeff[2] = dir1 * cosine / 2;
                coeff[3] = -dir2 * sine / 2;
                coeff[4] = 0;
                coeff[5] = 1;
                coeff[6] = dir1 * sine / 2;
                coeff[7] = dir2 * cosine / 2;
            }
            return coeff;
        }

        /// <summary>
        /// Sums the half-edge coefficients into one linear perimeter form, reading lineCoeff[2i +
        /// j] for half j of edge i. A 4-entry half belongs to edge i's rectangle; an 8-entry half
        /// spans two: the previous edge's and this edge's shapes for a first half, this edge's and
        /// the next edge's for a second half, matching the corner blocks from CalVertexCoeff. With
        /// useFloor each half is first multiplied by its rectangle's Floors.
        /// </summary>
        double[] CalPerimterCoeff(List<double[]> lineCoeff, List<LineInfo> lis, bool useFloor = false)
        {
            double[] result = new double[Building.Shapes.Count * 4];
            for (int i = 0; i < lis.Count(); i++)
            {
                for (int j = 0; j < 2; j++)
                {
                    var coeff = lineCoeff[i * 2 + j];
                    if (useFloor)
                    {
                        // The scaling happens in place on the arrays held in lineCoeff, so the
                        // caller's arrays are changed too.
                        for (int k = 0; k < coeff.Length; k++)
                        {
                            coeff[k] *= Building.Shapes[lis[i].Shape].Floors;
                        }
                    }
                    if (coeff.Length == 4)
                    {
                        int boundaryShape = lis[i].Shape;
                        for (int k = 0; k < 4; k++)
                        {
                            result[boundaryShape * 4 + k] += coeff[k];
                        }
                    }
                    else
                    {
                        int boundaryShape1 = lis[(i + lis.Count - 1 + j) % lis.Count].Shape;
                        int boundaryShape2 = lis[(i + 0 + j) % lis.Count].Shape;
                        for (int k = 0; k < 4; k++)
                        {
                            result[boundaryShape1 * 4 + k] += coeff[k];
                            result[boundaryShape2 * 4 + k] += coeff[k + 4];
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Length of one half-edge whose corner is a rectangle corner. On the side's own rectangle
        /// the half is half the side: Size1/2 for sides 0 and 2, Size2/2 for sides 1 and 3. For
        /// another rectangle's corner, the 8-entry form holds ±cos and ±sin on both blocks' X and Y
        /// slots, signed by firstHalf, plus 0.5 on one size slot picked by the corner number's
        /// parity, in the two-block layout CalPerimterCoeff assigns.
        /// </summary>
        double[] CalLineCoeff(LineInfo liMain, StandaloneVertexInfo svi, bool firstHalf)
        {
            double[] lineCoeff;
            var shp = Building.Shapes[liMain.Shape];
            var sine = liMain.Sin(shp.Rotation); 
            var cosine = liMain.Cos(shp.Rotation); 
            if (liMain.Shape == svi.Shape)
            {
                lineCoeff = new double[4];
                lineCoeff[liMain.Line % 2 == 0 ? 2 : 3] = 0.5;
            }
            else
            {
                lineCoeff = new double[8];
                var sign = firstHalf ? 1 : -1;
                lineCoeff[0] = sign * cosine;
                lineCoeff[1] = sign * sine;
                lineCoeff[4] = -sign * cosine;
                lineCoeff[5] = -sign * sine;
                if (firstHalf)
                {
                    lineCoeff[svi.Vertex % 2 == 0 ? 3 : 2] = 0.5;
                }
                else
                {
                    lineCoeff[svi.Vertex % 2 == 0 ? 7 : 6] = 0.5;
                }
            }
            return lineCoeff;
        }

        /// <summary>
        /// Length of one half-edge ending at a crossing V, measured along the side direction d. The
        /// side's midpoint and the rectangle centre C project to the same point on d, so the first
        /// half is (C − V)·d and the second (V − C)·d. The loops supply ∓V·d from V's x row (0..7)
        /// and y row (8..15); the centre term lands on this edge's rectangle X, Y slots, the second
        /// block for a first half, the first block for a second half.
        /// </summary>
        double[] CalLineCoeff(LineInfo liMain, LineInfo liSub, double[] vertexCoeff, bool firstHalf)
        {
            double[] lineCoeff = new double[8];
            var shp = Building.Shapes[liMain.Shape];
            var cosine = liMain.Cos(shp.Rotation); 
            var sine = liMain.Sin(shp.Rotation); 
            if (firstHalf)
            {
                for (int i = 0; i < 8; i++)
                {
                    lineCoeff[i] = -vertexCoeff[i] * cosine - vertexCoeff[i + 8] * sine;
                }
                lineCoeff[4] += cosine;
                lineCoeff[5] += sine;
            }
            else
            {
                for (int i = 0; i < 8; i++)
                {
                    lineCoeff[i] = vertexCoeff[i] * cosine + vertexCoeff[i + 8] * sine;
                }
                lineCoeff[0] -= cosine;
                lineCoeff[1] -= sine;
            }
            return lineCoeff;
        }

        /// <summary>
        /// Evaluates f = A/P² at the current parameters: A from the quadratic form, ∇A = S·p, P =
        /// periCoeff·p and ∇P = periCoeff, so ∂f/∂p_i = (∇A_i·P − 2·∇P_i·A)/P³. Example: A = 100, P
        /// = 40, ∇A_i = 10, ∇P_i = 2 gives (400 − 400)/64000 = 0 for that parameter.
        /// </summary>
        double[] CalCourtyardGradient(double[,] areaCoeff, double[] periCoeff)
        {
            double totalArea = 0, totalPeri = 0;
            double[] totalAreaCoeff = new double[Building.Shapes.Count * 4], totalPeriCoeff = new double[Building.Shapes.Count * 4];
            double[] parameters = new double[Building.Shapes.Count * 4];

            for (int i = 0; i < Building.Shapes.Count; i++)
            {
                parameters[i * 4] = Building.Shapes[i].X;
                parameters[i * 4 + 1] = Building.Shapes[i].Y;
                parameters[i * 4 + 2] = (Building.Shapes[i] as MassRectangle).Size1;
                parameters[i * 4 + 3] = (Building.Shapes[i] as MassRectangle).Size2;
            }
            for (int i = 0; i < parameters.Length; i++)
            {
                for (int j = i; j < parameters.Length; j++)
                {
                    if (i == j) totalArea += areaCoeff[i, j] * parameters[i] * parameters[j] / 2;
                    else totalArea += areaCoeff[i, j] * parameters[i] * parameters[j];
                }
                for (int j = 0; j < parameters.Length; j++)
                {
                    totalAreaCoeff[i] += areaCoeff[i, j] * parameters[j];
                }
                totalPeri += periCoeff[i] * parameters[i];
                totalPeriCoeff[i] += periCoeff[i];
            }

            double[] result = new double[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                result[i] = (totalAreaCoeff[i] * totalPeri - 2 * totalPeriCoeff[i] * totalArea) / (totalPeri * totalPeri * totalPeri);
            }
            return result;
        }

        /// <summary>
        /// Adds delta in place to each shape's X, Y, Size1 and Size2 using the shape*4 layout;
        /// delta needs at least Shapes.Count * 4 entries, and every shape must be a MassRectangle,
        /// or the as cast yields null and the Size1 access throws.
        /// </summary>
        public void ApplyValue(double[] delta)
        {
            for (int i = 0; i < Building.Shapes.Count; i++)
            {
                Building.Shapes[i].X += (float)delta[i * 4];
                Building.Shapes[i].Y += (float)delta[i * 4 + 1];
                (Building.Shapes[i] as MassRectangle).Size1 += (float)delta[i * 4 + 2];
                (Building.Shapes[i] as MassRectangle).Size2 += (float)delta[i * 4 + 3];
            }
        }

        /// <summary>
        /// Same normalise, scale and apply step as the courtyard overload, applied to the
        /// surface-to-volume descent direction; a zero gradient leaves the building unchanged.
        /// </summary>
        public void OptimizeHeatStep(float step, float goal)
        {
            double[] result = OptimizeHeatStep();
            double square = 0;
            for (int i = 0; i < result.Length; i++)
            {
                square += result[i] * result[i];
            }

            square = Math.Sqrt(square);
            if (square == 0)
            {
                return;
            }

            for (int i = 0; i < result.Length; i++)
            {
                result[i] /= square;
            }

            double[] delta = new double[result.Length];
            for (int i = 0; i < delta.Length; i++)
            {
                delta[i] = step * result[i];
            }
            ApplyValue(delta);
        }

        /// <summary>
        /// Returns the descent direction of the ratio CalCurrentHeatValue computes: exposed surface
        /// (footprint plus each level's perimeter times floor height) over volume (each level's
        /// area times floor height). Every level's union polygons are traced, all levels feed one
        /// area form, level 0 alone feeds a second form for the footprint, perimeters are summed
        /// unweighted, and the CalHeatGradient result is negated.
        /// </summary>
        public double[] OptimizeHeatStep()
        {
            var unions = GetBoundaryUnion();

            CalCurrentHeatValue(unions);

            // vertexInfos[level][polygon] mirrors unions[level].Item1[polygon], so the union's
            // flag array lines up with the same indices.
            var vertexInfos = FindRelatedRectangles(unions);

            #region COEFF
            List<List<List<double[]>>> vertexCoeff = new List<List<List<double[]>>>();
            for (int i = 0; i < vertexInfos.Count; i++)
            {
                vertexCoeff.Add(new List<List<double[]>>());
                for (int j = 0; j < vertexInfos[i].Count; j++)
                {
                    vertexCoeff[i].Add(new List<double[]>());
                    for (int k = 0; k < vertexInfos[i][j].VertexInfos.Count; k++)
                    {
                        vertexCoeff[i][j].Add(CalVertexCoeff(vertexInfos[i][j].VertexInfos[k]));
                    }
                }
            }

            // Two half-edges per edge again, entries 2k and 2k + 1 for edge k, in the order
            // CalPerimterCoeff reads.
            List<List<List<double[]>>> lineCoeff = new List<List<List<double[]>>>();
            for (int i = 0; i < vertexInfos.Count; i++)
            {
                lineCoeff.Add(new List<List<double[]>>());
                for (int j = 0; j < vertexInfos[i].Count; j++)
                {
                    lineCoeff[i].Add(new List<double[]>());
                    for (int k = 0; k < vertexInfos[i][j].LineInfos.Count; k++)
                    {
                        // Edge k runs from VertexInfos[k] to VertexInfos[(k + 1) % count]; each
                        // half is measured by the kind of its corner, as in the courtyard method.
                        if (vertexInfos[i][j].VertexInfos[k].IsIntersect)
                        {
                            lineCoeff[i][j].Add(CalLineCoeff(vertexInfos[i][j].LineInfos[k], vertexInfos[i][j].LineInfos[(k + vertexInfos[i][j].LineInfos.Count - 1) % vertexInfos[i][j].LineInfos.Count], vertexCoeff[i][j][k], true));
                        }
                        else
                        {
                            lineCoeff[i][j].Add(CalLineCoeff(vertexInfos[i][j].LineInfos[k], (vertexInfos[i][j].VertexInfos[k] as StandaloneVertexInfo), true));
                        }
                        if (vertexInfos[i][j].VertexInfos[(k + 1) % vertexInfos[i][j].VertexInfos.Count].IsIntersect)
                        {
                            lineCoeff[i][j].Add(CalLineCoeff(vertexInfos[i][j].LineInfos[k], vertexInfos[i][j].LineInfos[(k + 1) % vertexInfos[i][j].LineInfos.Count], vertexCoeff[i][j][(k + 1) % vertexCoeff[i][j].Count], false));
                        }
                        else
                        {
                            lineCoeff[i][j].Add(CalLineCoeff(vertexInfos[i][j].LineInfos[k], (vertexInfos[i][j].VertexInfos[(k + 1) % unions[i].Item1[j].Length] as StandaloneVertexInfo), true));
                        }
                    }
                }
            }

            // areaCoeffAll collects every level, so it evaluates to the summed area of all levels.
            double[,] areaCoeffAll = new double[Building.Shapes.Count * 4, Building.Shapes.Count * 4];
            double[,] areaCoeffZero = new double[Building.Shapes.Count * 4, Building.Shapes.Count * 4];
            for (int i = 0; i < vertexInfos.Count; i++)
            {
                for (int j = 0; j < vertexInfos[i].Count; j++)
                {
                    var coeff = CalAreaCoeff(vertexCoeff[i][j], vertexInfos[i][j].VertexInfos);
                    // Each polygon's area form is added with sign +1 when its union flag is true
                    // and −1 otherwise; a level of one rectangle carries the false flag
                    // GetBoundaryUnion gives it, so it enters with −1.
                    int sign = -1;
                    if (unions[i].Item2[j]) sign = 1;

                    // Only level 0 feeds areaCoeffZero, the footprint term of the surface.
                    if (i == 0)
                    {
                        for (int k = 0; k < Building.Shapes.Count * 4; k++)
                        {
                            for (int l = 0; l < Building.Shapes.Count * 4; l++)
                            {
                                areaCoeffZero[k, l] += coeff[k, l] * sign;
                            }
                        }
                    }

                    for (int k = 0; k < Building.Shapes.Count * 4; k++)
                    {
                        for (int l = 0; l < Building.Shapes.Count * 4; l++)
                        {
                            areaCoeffAll[k, l] += coeff[k, l] * sign;
                        }
                    }
                }
            }


            double[] totalPeriCoeff = new double[Building.Shapes.Count * 4];
            for (int i = 0; i < vertexInfos.Count; i++)
            {
                for (int j = 0; j < vertexInfos[i].Count; j++)
                {
                    // useFloor is false here; each level is traced separately, so a wall's floors
                    // are counted by the number of levels it appears on.
                    var coeff = CalPerimterCoeff(lineCoeff[i][j], vertexInfos[i][j].LineInfos, false);
                    for (int k = 0; k < Building.Shapes.Count * 4; k++)
                    {
                        totalPeriCoeff[k] += coeff[k];
                    }
                }
            }

            #endregion
            double[] result = CalHeatGradient(areaCoeffAll, areaCoeffZero, totalPeriCoeff);

            // Negated so a step lowers the ratio instead of raising it.
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = -result[i];
            }
            return result;
        }

        /// <summary>
        /// Builds one entry per floor level i = 0, 1, ...: the rectangles with Floors &gt; i as
        /// their corner points (Point1 of each line), unioned by BooleanShape.UnionPolygon into
        /// polygons with a flag each. A level of one rectangle skips the union and gets a single
        /// false flag. The loop stops at the first level no shape reaches; with baseOnly the
        /// do-while runs once. Example: Floors 3 and 1 give level 0 with both, levels 1 and 2 with
        /// the first only.
        /// </summary>
        public List<Tuple<PointF[][], bool[]>> GetBoundaryUnion(bool baseOnly = false)
        {
            List<Tuple<PointF[][], bool[]>> unions = new List<Tuple<PointF[][], bool[]>>();
            int i = 0;
            do
            {
                int c = 0;
                for (int j = 0; j < Building.Shapes.Count; j++)
                {
                    if (Building.Shapes[j].Floors > i) c++;
                }
                if (c == 0) break;
                PointF[][] rps = new PointF[c][];
                for (int j = 0, k = 0; j < Building.Shapes.Count; j++)
                {
                    if (Building.Shapes[j].Floors > i)
                    {
                        var lines = Building.Shapes[j].GetLines();
                        rps[k] = new PointF[lines.Count];
                        for (int l = 0; l < lines.Count; l++)
                        {
                            rps[k][l] = lines[l].Point1;
                        }
                        k++;
                    }
                }
                if (rps.Length == 1)
                {
                    unions.Add(new Tuple<PointF[][], bool[]>(rps, new bool[1]));
                }
                else
                {
                    unions.Add(BooleanShape.UnionPolygon(rps));
                }
                ++i;
            } while (!baseOnly);
            return unions;
        }
        
        /// <summary>
        /// Returns surface over volume for the levels in bu. The accumulator named totalArea starts
        /// at the level-0 footprint and gains each level's perimeter times floor height; totalPeri
        /// gains each level's area times floor height. Floor height comes from shape 0 alone.
        /// Example: one 10 × 10 box, 3 floors, Height 9, with Area.CalArea giving 100: surface 100
        /// + 3·40·3 = 460, volume 3·100·3 = 900, value ≈ 0.511.
        /// </summary>
        public double CalCurrentHeatValue(List<Tuple<PointF[][], bool[]>> bu)
        {
            double totalArea = Area.CalArea(bu[0].Item1, bu[0].Item2);
            double totalPeri = 0;
            double floorHeight = Building.Shapes[0].Height / Building.Shapes[0].Floors;
            for (int i = 0; i < bu.Count; i++)
            {
                totalPeri += Area.CalArea(bu[i].Item1, bu[i].Item2) * floorHeight;

                double polyPeri = 0;
                for (int j = 0; j < bu[i].Item1.Length; j++)
                {
                    for (int k = 0; k < bu[i].Item1[j].Length; k++)
                    {
                        polyPeri += new MassLine(bu[i].Item1[j][k], bu[i].Item1[j][(k + 1) % bu[i].Item1[j].Length]).Length;
                    }
                }

                totalArea += polyPeri * floorHeight;
            }
            return totalArea / totalPeri;
        }

        /// <summary>
        /// Traces every polygon of every level like the courtyard overload, but each polygon is a
        /// closed loop and the fallback search repeats until some side qualifies.
        /// Settings.NumericThreshold is doubled after each fallback pass and restored afterwards;
        /// it is shared state, so anything reading it meanwhile sees the enlarged value. The corner
        /// rotation at the end makes VertexInfos[k] the start corner of edge k.
        /// </summary>
        List<List<BoundaryInfo>> FindRelatedRectangles(List<Tuple<PointF[][], bool[]>> bu)
        {
            List<List<BoundaryInfo>> result = new List<List<BoundaryInfo>>();
            for (int i = 0; i < bu.Count; i++)
            {
                result.Add(new List<BoundaryInfo>());
                for (int j = 0; j < bu[i].Item1.Length; j++)
                {
                    BoundaryInfo bi = new BoundaryInfo();
                    for (int k = 0; k < bu[i].Item1[j].Length; k++)
                    {
                        float maxIntersect = 0;
                        int shapeIndex = -1, lineIndex = -1;
                        for (int l = 0; l < Building.Shapes.Count; l++)
                        {
                            var lines = Building.Shapes[l].GetLines();
                            for (int m = 0; m < 4; m++)
                            {
                                var line = lines[m];
                                var ri = MassLine.IntersectLine(line, new MassLine(bu[i].Item1[j][k], bu[i].Item1[j][(k + 1) % bu[i].Item1[j].Length]), false);
                                if (ri != null && ri.Length > maxIntersect)
                                {
                                    maxIntersect = ri.Length;
                                    shapeIndex = l;
                                    lineIndex = m;
                                }
                            }
                        }

                        float originalThresh = Settings.NumericThreshold;
                        while (shapeIndex == -1)
                        {
                            float maxDir = (float)Math.PI;
                            for (int l = 0; l < Building.Shapes.Count; l++)
                            {
                                var lines = Building.Shapes[l].GetLines();
                                for (int m = 0; m < 4; m++)
                                {
                                    var line = lines[m];
                                    if (line.IsInside(bu[i].Item1[j][k]) && line.IsInside(bu[i].Item1[j][(k + 1) % bu[i].Item1[j].Length]))
                                    {
                                        float angle = (float)(line.Dir - new MassLine(bu[i].Item1[j][k], bu[i].Item1[j][(k + 1) % bu[i].Item1[j].Length]).Dir);
                                        while (angle < -Math.PI / 2) angle += (float)Math.PI;
                                        while (angle > Math.PI / 2) angle -= (float)Math.PI;
                                        angle = (float)Math.Abs(angle);
                                        if (angle < maxDir)
                                        {
                                            maxDir = angle;
                                            shapeIndex = l;
                                            lineIndex = m;
                                        }
                                    }
                                }
                            }
                            Settings.NumericThreshold *= 2;
                        }
                        Settings.NumericThreshold = originalThresh;

                        bi.LineInfos.Add(new LineInfo(shapeIndex, lineIndex));
                    }

                    // Corner k is built after edge k: its own rectangle corner, numbered by the
                    // next side, when both edges lie on one rectangle, otherwise a crossing of the
                    // two sides.
                    for (int k = 0; k < bi.LineInfos.Count; k++)
                    {
                        if (bi.LineInfos[k].Shape == bi.LineInfos[(k + 1) % bi.LineInfos.Count].Shape)
                        {
                            bi.VertexInfos.Add(new StandaloneVertexInfo(bi.LineInfos[k].Shape, bi.LineInfos[(k + 1) % bi.LineInfos.Count].Line));
                        }
                        else
                        {
                            bi.VertexInfos.Add(new IntersectVertexInfo(bi.LineInfos[k], bi.LineInfos[(k + 1) % bi.LineInfos.Count]));
                        }
                    }

                    var vi1 = bi.VertexInfos.Last();
                    bi.VertexInfos.Remove(vi1);
                    bi.VertexInfos.Insert(0, vi1);

                    result[i].Add(bi);
                }
            }

            return result;
        }
        
        /// <summary>
        /// Gradient of F = (A0 + P·h)/(T·h), with T the area over all levels (areaCoeff), A0 the
        /// footprint area (areaCoeff0), P the total perimeter and h shape 0's floor height. Writing
        /// F = A0/(T·h) + P/T gives ∂F = (∇A0·T − ∇T·A0)/(T²·h) + (∇P·T − ∇T·P)/T², the two terms
        /// below; totalArea holds T and extraArea holds A0.
        /// </summary>
        double[] CalHeatGradient(double[,] areaCoeff, double[,] areaCoeff0, double[] periCoeff)
        {
            double totalArea = 0, totalPeri = 0, extraArea = 0;
            double[] totalAreaCoeff = new double[Building.Shapes.Count * 4], totalPeriCoeff = new double[Building.Shapes.Count * 4], zeroAreaCoeff = new double[Building.Shapes.Count * 4];
            double[] parameters = new double[Building.Shapes.Count * 4];

            double floorHeight = Building.Shapes[0].Height / Building.Shapes[0].Floors;

            for (int i = 0; i < Building.Shapes.Count; i++)
            {
                parameters[i * 4] = Building.Shapes[i].X;
                parameters[i * 4 + 1] = Building.Shapes[i].Y;
                parameters[i * 4 + 2] = (Building.Shapes[i] as MassRectangle).Size1;
                parameters[i * 4 + 3] = (Building.Shapes[i] as MassRectangle).Size2;
            }
            for (int i = 0; i < parameters.Length; i++)
            {
                for (int j = i; j < parameters.Length; j++)
                {
                    if (i == j)
                    {
                        totalArea += areaCoeff[i, j] * parameters[i] * parameters[j] / 2;
                        extraArea += areaCoeff0[i, j] * parameters[i] * parameters[j] / 2;
                    }
                    else
                    {
                        totalArea += areaCoeff[i, j] * parameters[i] * parameters[j];
                        extraArea += areaCoeff0[i, j] * parameters[i] * parameters[j];
                    }
                }
                for (int j = 0; j < parameters.Length; j++)
                {
                    totalAreaCoeff[i] += areaCoeff[i, j] * parameters[j];
                    zeroAreaCoeff[i] += areaCoeff0[i, j] * parameters[j];
                }
                totalPeri += periCoeff[i] * parameters[i];
                totalPeriCoeff[i] += periCoeff[i];
            }

            double[] result = new double[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                result[i] = (zeroAreaCoeff[i] * totalArea - totalAreaCoeff[i] * extraArea) / (totalArea * totalArea * floorHeight)
                    + (totalPeriCoeff[i] * totalArea - totalAreaCoeff[i] * totalPeri) / (totalArea * totalArea);
            }
            return result;
        }

        /// <summary>
        /// Moves the building one step of length step toward a target area ratio. Nothing changes
        /// when the gradient is zero or the current ratio is already within
        /// Settings.NumericThreshold of goal; the array overload chooses the direction's sign.
        /// </summary>
        public void OptimizeAreaStep(float step, float goal, Parcel parcel, bool baseOnly = false)
        {
            double value;
            double[] result = OptimizeAreaStep(goal, parcel, baseOnly, out value);
            double square = 0;
            for (int i = 0; i < result.Length; i++)
            {
                square += result[i] * result[i];
            }

            square = Math.Sqrt(square);
            if (square == 0 || Math.Abs(value - goal) <= Settings.NumericThreshold)
            {
                return;
            }

            for (int i = 0; i < result.Length; i++)
            {
                result[i] /= square;
            }

            double[] delta = new double[result.Length];
            for (int i = 0; i < delta.Length; i++)
            {
                delta[i] = step * result[i];
            }
            ApplyValue(delta);
        }

        /// <summary>
        /// Returns the area gradient signed toward goal and reports the current ratio in value:
        /// summed union area of the levels (only level 0 with baseOnly) over the parcel area. The
        /// gradient is S·p of the signed area form, negated when the ratio exceeds goal so the step
        /// shrinks area, kept otherwise. Example: value 0.55 with goal 0.4 negates; 0.3 or 0.4
        /// keeps it.
        /// </summary>
        public double[] OptimizeAreaStep(float goal, Parcel parcel, bool baseOnly, out double value)
        {
            double parcelArea = CalParcelArea(parcel);
            var unions = GetBoundaryUnion(baseOnly);
            value = CalCurrentAreaValue(unions, parcelArea);
            var vertexInfos = FindRelatedRectangles(unions);

            List<List<List<double[]>>> vertexCoeff = new List<List<List<double[]>>>();
            for (int i = 0; i < vertexInfos.Count; i++)
            {
                vertexCoeff.Add(new List<List<double[]>>());
                for (int j = 0; j < vertexInfos[i].Count; j++)
                {
                    vertexCoeff[i].Add(new List<double[]>());
                    for (int k = 0; k < vertexInfos[i][j].VertexInfos.Count; k++)
                    {
                        vertexCoeff[i][j].Add(CalVertexCoeff(vertexInfos[i][j].VertexInfos[k]));
                    }
                }
            }

            double[,] areaCoeff = new double[Building.Shapes.Count * 4, Building.Shapes.Count * 4];
            for (int i = 0; i < vertexInfos.Count; i++)
            {
                for (int j = 0; j < vertexInfos[i].Count; j++)
                {
                    var coeff = CalAreaCoeff(vertexCoeff[i][j], vertexInfos[i][j].VertexInfos);
                    int sign = -1;
                    if (unions[i].Item2[j]) sign = 1;

                    for (int k = 0; k < Building.Shapes.Count * 4; k++)
                    {
                        for (int l = 0; l < Building.Shapes.Count * 4; l++)
                        {
                            areaCoeff[k, l] += coeff[k, l] * sign;
                        }
                    }
                }
            }

            double[] result = CalAreaGradient(areaCoeff);

            if (goal < value)
            {
                for (int i = 0; i < result.Length; i++)
                {
                    result[i] = -result[i];
                }
            }

            return result;
        }

        /// <summary>
        /// Uses the start point of every parcel line as a polygon vertex, taking the parcel as a
        /// closed loop of those points; the sign of the area is whatever Area.CalArea gives for
        /// their winding.
        /// </summary>
        public double CalParcelArea(Parcel parcel)
        {
            PointF[] points = new PointF[parcel.Lines.Count];
            for (int i = 0; i < points.Length; i++)
            {
                points[i] = parcel.Lines[i].Point1;
            }
            return Area.CalArea(points);
        }

        /// <summary>
        /// Sums the flagged union area of every level in bu and divides by parcelArea: total floor
        /// area over parcel area for all levels, ground coverage when only level 0 is present.
        /// </summary>
        public double CalCurrentAreaValue(List<Tuple<PointF[][], bool[]>> bu, double parcelArea)
        {
            double totalArea = 0;
            for (int i = 0; i < bu.Count; i++)
            {
                totalArea += Area.CalArea(bu[i].Item1, bu[i].Item2);
            }
            return totalArea / parcelArea;
        }

        /// <summary>
        /// Returns S·p, the gradient of the flagged area sum, reading the current parameters in the
        /// shape*4 layout.
        /// </summary>
        double[] CalAreaGradient(double[,] areaCoeff)
        {
            double totalArea = 0;
            double[] totalAreaCoeff = new double[Building.Shapes.Count * 4];
            double[] parameters = new double[Building.Shapes.Count * 4];

            for (int i = 0; i < Building.Shapes.Count; i++)
            {
                parameters[i * 4] = Building.Shapes[i].X;
                parameters[i * 4 + 1] = Building.Shapes[i].Y;
                parameters[i * 4 + 2] = (Building.Shapes[i] as MassRectangle).Size1;
                parameters[i * 4 + 3] = (Building.Shapes[i] as MassRectangle).Size2;
            }
            for (int i = 0; i < parameters.Length; i++)
            {
                for (int j = i; j < parameters.Length; j++)
                {
                    if (i == j) totalArea += areaCoeff[i, j] * parameters[i] * parameters[j] / 2;
                    else totalArea += areaCoeff[i, j] * parameters[i] * parameters[j];
                }
                for (int j = 0; j < parameters.Length; j++)
                {
                    totalAreaCoeff[i] += areaCoeff[i, j] * parameters[j];
                }
            }
            return totalAreaCoeff;
        }
        
        /// <summary>
        /// Takes one combined step: the blended direction is normalised to length step and passed
        /// to ApplyCorrectDelta, which moves the shapes through the quadratic program rather than
        /// adding the delta directly.
        /// </summary>
        public void OptimizeAllStep(float step, Parcel parcel)
        {
            double[] result = OptimizeAllStep(parcel);
            double square = 0;
            for (int i = 0; i < result.Length; i++)
            {
                square += result[i] * result[i];
            }

            square = Math.Sqrt(square);
            if (square == 0)
            {
                return;
            }

            for (int i = 0; i < result.Length; i++)
            {
                result[i] /= square;
            }

            double[] delta = new double[result.Length];
            for (int i = 0; i < delta.Length; i++)
            {
                delta[i] = step * result[i];
            }

            ApplyCorrectDelta(delta, parcel);
        }

        /// <summary>
        /// Blends four directions: courtyard ascent for weaker courtyards scaled by fs, the
        /// ground-coverage direction toward areaMin weighted by medialAxisWeight, the all-floor
        /// area direction toward heatMax weighted by areaWeight, and the heat descent weighted by
        /// heatWeight. Each term is a raw gradient, so its size also depends on the scale of its
        /// score.
        /// </summary>
        double[] OptimizeAllStep(Parcel parcel)
        {
            double[] result = new double[Building.Shapes.Count * 4];
            double fs = 200;
            double medialAxisWeight = 5;
            double areaWeight = 1.0;
            double heatWeight = 2;
            float areaMin = 0.4f;
            float heatMax = 2f;
            // Each found courtyard is a point list with the flag that FindRelatedRectangles reads
            // as ishole.
            var courtyards = CourtyardFinder.Find(Building);
            List<double> courtyardValues = new List<double>();
            // maxValue starts at 0, so when every score is negative the gaps are measured from 0
            // rather than from the highest score.
            double maxValue = 0;
            foreach (var crt in courtyards)
            {
                var val = CalCurrentCourtyardValue(crt.Item1, crt.Item2);
                courtyardValues.Add(val);
                if (val > maxValue) maxValue = val;
            }
            // Each courtyard's weight is its gap below the best score, so the best courtyard gets
            // 0. Example: scores 0.02, 0.05, 0.03 give gaps 0.03, 0, 0.02, sum 0.05, ratios 0.6,
            // 0, 0.4.
            for (int i = 0; i < courtyardValues.Count; i++)
            {
                courtyardValues[i] = maxValue - courtyardValues[i];
            }

            double courtyardValueSum = courtyardValues.Sum();

            // A zero sum, as when all scores are equal and not below 0, adds no courtyard term.
            if (courtyardValueSum > 0)
            {
                double[] ratios = new double[courtyardValues.Count];
                for (int i = 0; i < ratios.Length; i++)
                {
                    ratios[i] = courtyardValues[i] / courtyardValueSum;
                }

                for (int i = 0; i < ratios.Length; i++)
                {
                    if (ratios[i] > 0)
                    {
                        // Only courtyards with a positive ratio are traced; each adds its ascent
                        // gradient times its ratio times fs.
                        var delta1 = OptimizeCourtyardStep(courtyards[i].Item1, courtyards[i].Item2);
                        for (int j = 0; j < delta1.Length; j++)
                        {
                            result[j] += delta1[j] * ratios[i] * fs;
                        }
                    }
                }
            }


            double area1;
            // Ground level only (baseOnly true) aiming at areaMin; the array overload has no
            // tolerance check, so this term is added even when the coverage sits at the target.
            var delta2 = OptimizeAreaStep(areaMin, parcel, true, out area1);
            for (int i = 0; i < delta2.Length; i++)
            {
                result[i] += delta2[i] * medialAxisWeight;
            }

            double area2;
            // All levels (baseOnly false), so the ratio here is total floor area over parcel area,
            // aimed at heatMax.
            var delta3 = OptimizeAreaStep(heatMax, parcel, false, out area2);
            for (int i = 0; i < delta3.Length; i++)
            {
                result[i] += delta3[i] * areaWeight;
            }

            // Already negated inside OptimizeHeatStep(), so adding it lowers the surface-to-volume
            // ratio.
            var delta4 = OptimizeHeatStep();
            for (int i = 0; i < delta4.Length; i++)
            {
                result[i] += delta4[i] * heatWeight;
            }


            return result;
        }

        /// <summary>
        /// Moves the shapes through rusv's quadratic program instead of adding delta. rusv is
        /// configured and given the parcel, then each parameter's linear objective term is set to
        /// −2·(x0 + delta), the linear part of the squared distance ‖x − (x0 + delta)‖²; the solver
        /// starts from rusv.X0 and its result overwrites X, Y, Size1 and Size2 of every shape.
        /// </summary>
        public void ApplyCorrectDelta(double[] delta, Parcel parcel)
        {

            var rusv = new RandomUnionShapeValue();
            rusv.MinimalSize = 0.05f;
            rusv.AllFloors = true;
            rusv.InequalityUseRealValue = true;
            rusv.Building = Building;
            rusv.ApplyParcel(parcel);

            for (int j = 0; j < Building.Shapes.Count; j++)
            {
                // j << 2 | k equals j*4 + k because the low two bits of j << 2 are zero, so these
                // are shape j's X, Y, Size1 and Size2 slots.
                rusv.QP.Objective.Q[j << 2] = -(rusv.X0[j << 2] + delta[j << 2]) * 2;
                rusv.QP.Objective.Q[j << 2 | 1] = -(rusv.X0[j << 2 | 1] + delta[j << 2 | 1]) * 2;
                rusv.QP.Objective.Q[j << 2 | 2] = -(rusv.X0[j << 2 | 2] + delta[j << 2 | 2]) * 2;
                rusv.QP.Objective.Q[j << 2 | 3] = -(rusv.X0[j << 2 | 3] + delta[j << 2 | 3]) * 2;
            }
            var rr = rusv.QP.Solve(rusv.X0);
            // The solution uses the same shape*4 layout, and every shape must be a MassRectangle
            // for the assignments below.
            for (int i = 0; i < Building.Shapes.Count; i++)
            {
                MassRectangle mr = Building.Shapes[i] as MassRectangle;
                mr.X =(float) rr[i << 2];
                mr.Y = (float)rr[i << 2 | 1];
                mr.Size1 = (float)rr[i << 2 | 2];
                mr.Size2 = (float)rr[i << 2 | 3];
            }
        }

        /// <summary>
        /// Returns the signed area matrix for the levels GetBoundaryUnion(baseOnly) yields, by
        /// default the ground level only, assembled as in OptimizeAreaStep but not evaluated.
        /// </summary>
        public double[,] CalAreaCoeff(bool baseOnly = true)
        {
            var unions = GetBoundaryUnion(baseOnly);

            var vertexInfos = FindRelatedRectangles(unions);

            List<List<List<double[]>>> vertexCoeff = new List<List<List<double[]>>>();
            for (int i = 0; i < vertexInfos.Count; i++)
            {
                vertexCoeff.Add(new List<List<double[]>>());
                for (int j = 0; j < vertexInfos[i].Count; j++)
                {
                    vertexCoeff[i].Add(new List<double[]>());
                    for (int k = 0; k < vertexInfos[i][j].VertexInfos.Count; k++)
                    {
                        vertexCoeff[i][j].Add(CalVertexCoeff(vertexInfos[i][j].VertexInfos[k]));
                    }
                }
            }

            double[,] areaCoeff = new double[Building.Shapes.Count * 4, Building.Shapes.Count * 4];
            for (int i = 0; i < vertexInfos.Count; i++)
            {
                for (int j = 0; j < vertexInfos[i].Count; j++)
                {
                    var coeff = CalAreaCoeff(vertexCoeff[i][j], vertexInfos[i][j].VertexInfos);
                    int sign = -1;
                    if (unions[i].Item2[j]) sign = 1;

                    for (int k = 0; k < Building.Shapes.Count * 4; k++)
                    {
                        for (int l = 0; l < Building.Shapes.Count * 4; l++)
                        {
                            areaCoeff[k, l] += coeff[k, l] * sign;
                        }
                    }
                }
            }

            return areaCoeff;
        }

        /// <summary>
        /// Either a near-horizontal boundary edge (Index = polygon, edge; Value left at 0) or a
        /// horizontal mid-line (Index = polygon and edge of the lower then upper bounding edge;
        /// Value = half the gap between them).
        /// </summary>
        class HorizontalLine
        {
            public float XMin { get; set; }
            public float XMax { get; set; }
            public float Y { get; set; }
            public int[] Index { get; set; }
            public float Value { get; set; }
        }

        /// <summary>
        /// Vertical counterpart: a near-vertical boundary edge, or a vertical mid-line whose Index
        /// lists the left then right bounding edge and whose Value is half the gap.
        /// </summary>
        class VerticalLine
        {
            public float YMin { get; set; }
            public float YMax { get; set; }
            public float X { get; set; }
            public int[] Index { get; set; }
            public float Value { get; set; }
        }

        /// <summary>
        /// Measures the widest clear span of the ground-floor union, treating its edges as
        /// axis-aligned, and can constrain rusv to keep it. Horizontal edges are cut into strips at
        /// their snapped X ends and paired per strip into horizontal mid-lines with half-gap
        /// values; vertical edges give vertical mid-lines the same way. The winning crossing of two
        /// mid-lines has the largest smaller half-gap with no boundary edge closer than it; a
        /// constraint is then added on the sides bounding that gap.
        /// </summary>
        public void MedialAxis(RandomUnionShapeValue rusv, float min, bool useRealValue = false)
        {
            var unions = GetBoundaryUnion(true);
            var vertexInfos = FindRelatedRectangles(unions);

            // set of value of the points in horizontal direction
            List<float> hxValues = new List<float>();
            // set of all horizontal lines
            List<List<HorizontalLine>> lhLines = new List<List<HorizontalLine>>();
            // all horizontal lines
            List<HorizontalLine> hlLines = new List<HorizontalLine>();

            // set of value of the points in Vertical direction
            List<float> vyValues = new List<float>();
            // set of all Vertical lines
            List<List<VerticalLine>> lvLines = new List<List<VerticalLine>>();
            // all Vertical lines
            List<VerticalLine> vlLines = new List<VerticalLine>();

            // collect all line
            for (int j = 0; j < unions[0].Item1.Length; j++)
            {
                for (int k = 0; k < unions[0].Item1[j].Length; k++)
                {
                    var p0 = unions[0].Item1[j][k];
                    var p1 = unions[0].Item1[j][(k + 1) % unions[0].Item1[j].Length];
                    // An edge counts as horizontal when its X extent exceeds its Y extent; its Y
                    // is the mean of both ends, which flattens slightly tilted edges.
                    if (Math.Abs(p0.X - p1.X) > Math.Abs(p0.Y - p1.Y))
                    {
                        hlLines.Add(new HorizontalLine
                        {
                            XMin = Math.Min(p0.X, p1.X),
                            XMax = Math.Max(p0.X, p1.X),
                            Y = (p0.Y + p1.Y) / 2,
                            Index = new int[] { j, k }
                        });
                    }
                    else
                    {
                        vlLines.Add(new VerticalLine
                        {
                            YMin = Math.Min(p0.Y, p1.Y),
                            YMax = Math.Max(p0.Y, p1.Y),
                            X = (p0.X + p1.X) / 2,
                            Index = new int[] { j, k }
                        });
                    }
                }
            }

            // initialize the collection of Horizontal lines
            foreach (var hl in hlLines)
            {
                // Value in the x direction
                if (!hxValues.Any(hx => Math.Abs(hx - hl.XMin) < Settings.NumericThreshold))
                    hxValues.Add(hl.XMin);
                // X ends closer than Settings.NumericThreshold to a kept value count as that
                // value, so near-equal ends collapse onto the first one seen.
                if (!hxValues.Any(hx => Math.Abs(hx - hl.XMax) < Settings.NumericThreshold))
                    hxValues.Add(hl.XMax);
            } 
            hxValues.Sort();
            foreach (var hl in hlLines)
            {
                // Each end snaps to the nearest kept value, the first one on ties. Example: with
                // threshold 0.001, ends 10.0 and 10.0004 both become 10.0.
                hl.XMin = hxValues.First(hx => Math.Abs(hx - hl.XMin) == hxValues.Min(hx1 => Math.Abs(hx1 - hl.XMin)));
                hl.XMax = hxValues.First(hx => Math.Abs(hx - hl.XMax) == hxValues.Min(hx1 => Math.Abs(hx1 - hl.XMax)));
            }
            // for every two clossline veticies, get all horizontal line lies in the area
            for (int i = 0; i < hxValues.Count - 1; i++)
            {
                // Strip i spans hxValues[i] to hxValues[i + 1]; the horizontal edges overlapping
                // it are sorted by Y so consecutive ones can be paired.
                List<HorizontalLine> lines = new List<HorizontalLine>();
                foreach (var line in hlLines)
                {
                    if (line.XMin < hxValues[i + 1] && line.XMax > hxValues[i])
                    {
                        lines.Add(line);                        
                    }
                }

                lhLines.Add(lines.OrderBy(hl => hl.Y).ToList());
            }

            // merge the line if they are in the same position (for the differenct of the rotation or position of building, the line will be the same)
            List<HorizontalLine> hvLines = new List<HorizontalLine>();
            for (int i = 0; i < lhLines.Count; i++)
            {
                // Edges pair first with second, third with fourth, and so on; an odd last edge
                // stays unpaired. A pair already matched in another strip is skipped, so each pair
                // yields one mid-line. Example: edges at Y 0, 8, 12, 20 give mid-lines at Y 4 and
                // 16, each with Value 4.
                for (int j = 0; j < lhLines[i].Count / 2; j++)
                {
                    if (!hvLines.Any(ma =>
                    {
                        return ma.Index[0] == lhLines[i][j * 2].Index[0]
                            && ma.Index[1] == lhLines[i][j * 2].Index[1]
                            && ma.Index[2] == lhLines[i][j * 2 + 1].Index[0]
                            && ma.Index[3] == lhLines[i][j * 2 + 1].Index[1];
                    }))
                    {
                        var hvLine = new HorizontalLine {
                            XMin = hxValues[i],
                            XMax = hxValues[i + 1],
                            Y = (lhLines[i][j * 2].Y + lhLines[i][j * 2 + 1].Y) / 2,
                            Value = (lhLines[i][j * 2 + 1].Y - lhLines[i][j * 2].Y) / 2,
                            Index = new int[]{ lhLines[i][j * 2].Index[0], lhLines[i][j * 2].Index[1], lhLines[i][j * 2 + 1].Index[0], lhLines[i][j * 2 + 1].Index[1]  }
                        };
                        // The pair's Y range is shrunk by the threshold so the pair's own edges
                        // never count as lying between them; the mid-line then extends strip by
                        // strip left and right until a strip holds an edge strictly inside that
                        // range.
                        var minY = Math.Min(lhLines[i][j * 2].Y, lhLines[i][j * 2 + 1].Y) + Settings.NumericThreshold;
                        var maxY = Math.Max(lhLines[i][j * 2].Y, lhLines[i][j * 2 + 1].Y) - Settings.NumericThreshold;
                        for (int k = i - 1; k >= 0; k--)
                        {
                            if (lhLines[k].Any(l => l.Y > minY && l.Y < maxY))
                            {
                                break;
                            }
                            hvLine.XMin = hxValues[k];
                        }
                        for (int k = i + 1; k < lhLines.Count; k++)
                        {
                            if (lhLines[k].Any(l => l.Y > minY && l.Y < maxY))
                            {
                                break;
                            }
                            hvLine.XMax = hxValues[k + 1];
                        }

                        hvLines.Add(hvLine);
                    }
                }
            }

            // do similar operation for vertical line

            foreach (var vl in vlLines)
            {
                // Same steps with the axes swapped: Y ends are merged and snapped, strips become
                // horizontal bands, and edges are paired in X order.
                if (!vyValues.Any(vy => Math.Abs(vy - vl.YMin) < Settings.NumericThreshold))
                    vyValues.Add(vl.YMin);
                if (!vyValues.Any(vy => Math.Abs(vy - vl.YMax) < Settings.NumericThreshold))
                    vyValues.Add(vl.YMax);
            }
            vyValues.Sort();
            foreach (var vl in vlLines)
            {
                vl.YMin = vyValues.First(vy => Math.Abs(vy - vl.YMin) == vyValues.Min(vy1 => Math.Abs(vy1 - vl.YMin)));
                vl.YMax = vyValues.First(vy => Math.Abs(vy - vl.YMax) == vyValues.Min(vy1 => Math.Abs(vy1 - vl.YMax)));
            }
            for (int i = 0; i < vyValues.Count - 1; i++)
            {
                List<VerticalLine> lines = new List<VerticalLine>();
                foreach (var line in vlLines)
                {
                    if (line.YMin < vyValues[i + 1] && line.YMax > vyValues[i])
                    {
                        lines.Add(line);                        
                    }
                }

                lvLines.Add(lines.OrderBy(vl => vl.X).ToList());
            }

            List<VerticalLine> vvLines = new List<VerticalLine>();
            for (int i = 0; i < lvLines.Count; i++)
            {
                for (int j = 0; j < lvLines[i].Count / 2; j++)
                {
                    if (!vvLines.Any(ma =>
                    {
                        return ma.Index[0] == lvLines[i][j * 2].Index[0]
                            && ma.Index[1] == lvLines[i][j * 2].Index[1]
                            && ma.Index[2] == lvLines[i][j * 2 + 1].Index[0]
                            && ma.Index[3] == lvLines[i][j * 2 + 1].Index[1];
                    }))
                    {
                        var vvLine = new VerticalLine
                        {
                            YMin = vyValues[i],
                            YMax = vyValues[i + 1],
                            X = (lvLines[i][j * 2].X + lvLines[i][j * 2 + 1].X) / 2,
                            Value = (lvLines[i][j * 2 + 1].X - lvLines[i][j * 2].X) / 2,
                            Index = new int[] { lvLines[i][j * 2].Index[0], lvLines[i][j * 2].Index[1], lvLines[i][j * 2 + 1].Index[0], lvLines[i][j * 2 + 1].Index[1] }
                        };
                        // Same shrink-and-extend as for horizontal mid-lines, over neighbouring
                        // bands.
                        var minX = Math.Min(lvLines[i][j * 2].X, lvLines[i][j * 2 + 1].X) + Settings.NumericThreshold;
                        var maxX = Math.Max(lvLines[i][j * 2].X, lvLines[i][j * 2 + 1].X) - Settings.NumericThreshold;
                        for (int k = i - 1; k >= 0; k--)
                        {
                            if (lvLines[k].Any(l => l.X > minX && l.X < maxX))
                            {
                                break;
                            }
                            vvLine.YMin = vyValues[k];
                        }
                        for (int k = i + 1; k < lvLines.Count; k++)
                        {
                            if (lvLines[k].Any(l => l.X > minX && l.X < maxX))
                            {
                                break;
                            }
                            vvLine.YMax = vyValues[k + 1];
                        }

                        vvLines.Add(vvLine);
                    }
                }
            }

            // maxV starts at 0, so only a positive half-gap can win; maxH and maxVLine hold the
            // winner, and at most one of them is non-null.
            float maxV = 0;
            HorizontalLine maxH = null;
            VerticalLine maxVLine = null;
            foreach (var h in hvLines)
            {
                foreach (var v in vvLines)
                {
                    // if they are near or across
                    if (h.XMin <= v.X && h.XMax >= v.X && v.YMin <= h.Y && v.YMax >= h.Y)
                    {
                        // calculate the max movement
                        var max = Math.Min(h.Value, v.Value);

                        // if there is no nearby line, set it
                        bool set = false;
                        // A crossing at (v.X, h.Y) is rejected when a horizontal edge is nearer
                        // than max: edges at a Y distance of at least max minus the threshold are
                        // ignored, a remaining edge spanning v.X is nearer, and otherwise its
                        // nearer end is tested by squared distance. Example: max 5, edge 3 away in
                        // Y ending 3 left of v.X gives 9 + 9 = 18 < 25, so the crossing is
                        // rejected.
                        foreach (var hl in hlLines)
                        {
                            if (Math.Abs(hl.Y - h.Y) >= max - Settings.NumericThreshold) continue;
                            
                            if (v.X >= hl.XMin && v.X <= hl.XMax)
                            {
                                set = true;
                                break;
                            }
                            else
                            {
                                var dx = Math.Min(Math.Abs(v.X - hl.XMin), Math.Abs(v.X - hl.XMax));
                                if ((h.Y - hl.Y) * (h.Y - hl.Y) + dx * dx < max * max)
                                {
                                    set = true;
                                    break;
                                }
                            }
                        }
                        if (set) continue;

                        // The same test against vertical edges, distance measured in X and ends
                        // compared along Y.
                        foreach (var vl in vlLines)
                        {
                            if (Math.Abs(vl.X - v.X) >= max - Settings.NumericThreshold) continue;

                            if (h.Y >= vl.YMin && h.Y <= vl.YMax)
                            {
                                set = true;
                                break;
                            }
                            else
                            {
                                var dy = Math.Min(Math.Abs(h.Y - vl.YMin), Math.Abs(h.Y - vl.YMax));
                                if ((v.X - vl.X) * (v.X - vl.X) + dy * dy < max * max)
                                {
                                    set = true;
                                    break;
                                }
                            }
                        }
                        // Past this point no edge is nearer than max; the smaller half-gap is the
                        // candidate value, and its mid-line is kept, the vertical one when both
                        // are equal.
                        if (set) continue;

                        // if the vertorical or the horizontal is shrink, find the max line
                        if (h.Value < v.Value)
                        {
                            if (h.Value > maxV)
                            {
                                maxV = h.Value;
                                maxH = h;
                                maxVLine = null;
                            }
                        }
                        else
                        {
                            if (v.Value > maxV)
                            {
                                maxV = v.Value;
                                maxVLine = v;
                                maxH = null;
                            }
                        }
                    }
                }
            }

            // Set even when rusv is null, so MedialAxis(null, ...) serves as a pure measurement.
            MASize = maxV * 2;

            if (rusv == null) return;

            // find the constraint and apply
            if (maxH != null)
            {
                // Index[0..1] is the lower bounding edge and Index[2..3] the upper one, by each
                // strip's Y order; vertexInfos[0] was traced from the same unions[0], so those
                // polygon and edge indices map straight to the rectangle sides under the edges.
                var sl = vertexInfos[0][maxH.Index[0]].LineInfos[maxH.Index[1]];
                var ol = vertexInfos[0][maxH.Index[2]].LineInfos[maxH.Index[3]];
                if (sl.Shape != ol.Shape)
                {
                    // For sides on different rectangles the expression is −Y_s + Size2_s/2 + Y_o +
                    // Size2_o/2, over slots shape*4 + 1 and shape*4 + 3 of each; R is −min, or
                    // −max(min, MASize) with useRealValue. Example: min 3, MASize 4 and
                    // useRealValue give R = −4.
                    LinearConstraint lc = new LinearConstraint(new string[]
                                                               { "Y" + sl.Shape,
                                                                 "H" + sl.Shape,
                                                                 "Y" + ol.Shape,
                                                                 "H" + ol.Shape }, false);
                    lc.Q[0] = -1;
                    lc.Q[1] = 0.5;
                    lc.Q[2] = 1;
                    lc.Q[3] = 0.5;
                    if (useRealValue) lc.R = -Math.Max(min, MASize);
                    else lc.R = -min;
                    rusv.QP.AddConstraint(
                        lc,
                        sl.Shape * 4 + 1,
                        sl.Shape * 4 + 3,
                        ol.Shape * 4 + 1,
                        ol.Shape * 4 + 3);
                }
                else
                {
                    // When both bounding sides belong to one rectangle, only its Size2 slot is
                    // constrained, with coefficient 1 and the same R.
                    LinearConstraint lc = new LinearConstraint(new string[]
                                                               { "H" + sl.Shape }, false);
                    lc.Q[0] = 1;
                    if (useRealValue) lc.R = -Math.Max(min, MASize);
                    else lc.R = -min;
                    rusv.QP.AddConstraint(
                        lc,
                        sl.Shape * 4 + 3);
                }
            }

            if (maxVLine != null)
            {
                // Index[0..1] is the left bounding edge and Index[2..3] the right one, by each
                // band's X order.
                var sl = vertexInfos[0][maxVLine.Index[0]].LineInfos[maxVLine.Index[1]];
                var ol = vertexInfos[0][maxVLine.Index[2]].LineInfos[maxVLine.Index[3]];
                if (sl.Shape != ol.Shape)
                {
                    // Vertical counterpart over the X slot (shape*4) and the W slot (shape*4 + 2,
                    // Size1): −X_s + Size1_s/2 + X_o + Size1_o/2, with R chosen as for the
                    // horizontal case.
                    LinearConstraint lc = new LinearConstraint(new string[]
                                                               { "X" + sl.Shape,
                                                                 "W" + sl.Shape,
                                                                 "X" + ol.Shape,
                                                                 "W" + ol.Shape }, false);
                    lc.Q[0] = -1;
                    lc.Q[1] = 0.5;
                    lc.Q[2] = 1;
                    lc.Q[3] = 0.5;
                    if (useRealValue) lc.R = -Math.Max(min, MASize);
                    else lc.R = -min;
                    rusv.QP.AddConstraint(
                        lc,
                        sl.Shape * 4,
                        sl.Shape * 4 + 2,
                        ol.Shape * 4,
                        ol.Shape * 4 + 2);
                }
                else
                {
                    // One rectangle on both sides constrains its Size1 slot alone.
                    LinearConstraint lc = new LinearConstraint(new string[]
                                                               { "W" + sl.Shape }, false);
                    lc.Q[0] = 1;
                    if (useRealValue) lc.R = -Math.Max(min, MASize);
                    else lc.R = -min;
                    rusv.QP.AddConstraint(lc,
                                          sl.Shape * 4 + 2);
                }
            }
        }
    }
}
