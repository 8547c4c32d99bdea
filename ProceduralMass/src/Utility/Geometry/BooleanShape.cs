/*
 * Computes union, intersection, difference and exclusive-or of float polygons by scaling them onto
 * an integer grid for ClipperLib, where one grid unit equals Common.Settings.NumericThreshold. The
 * multi-polygon union first snaps nearby coordinates to shared grid values in PreProcess. It then
 * grows each polygon by one grid unit, unions them one at a time, and shrinks the result back.
 * PostProcess then pulls each result vertex onto a nearby input vertex or edge crossing, drops
 * duplicate and collinear points, and splits rings at repeated vertices. The two-operand methods
 * round coordinates directly, apply their own one-unit offsets around the Clipper call, and return
 * rings paired with a flag computed from Clipper's Orientation.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ProceduralMass.Mass;

namespace ProceduralMass.Utility.Geometry
{
    public class BooleanShape
    {
        /// <summary>
        /// Running average of one coordinate axis, built from all input values that fell within
        /// NumericThreshold of it, plus its rounded grid value once Integer is called.
        /// </summary>
        class XYValue
        {
            public float Value { get; set; }

            public long IntValue { get; set; }

            /// <summary>
            /// Count of values averaged so far; it starts at 1 for the value passed to the
            /// constructor.
            /// </summary>
            public int Number { get; set; }

            public XYValue(float value)
            {
                Value = value;
                Number = 1;
            }

            /// <summary>
            /// Folds one more value into the mean incrementally, for example Value 2 with Number 1,
            /// then NewValue(4) gives (2*1+4)/2 = 3 and Number 2.
            /// </summary>
            public void NewValue(float value)
            {
                Value = ((Value * Number) + value) / (Number + 1);
                Number = Number + 1;
            }

            /// <summary>
            /// Must run only after all NewValue calls, since it freezes the current mean, for
            /// example a mean of 3.456 with a threshold of 0.01 becomes 346.
            /// </summary>
            public void Integer()
            {
                IntValue = (long)Math.Round(Value / Common.Settings.NumericThreshold);
            }
        }

        /// <summary>
        /// Returns the merged rings plus one flag per ring; with one input the polygon is returned
        /// unchanged with a single false flag, and with none both arrays are empty.
        /// </summary>
        public static Tuple<PointF[][], bool[]> UnionPolygon(PointF[][] polygons)
        {
            if (polygons.Length < 2)
            {
                if (polygons.Length == 0)
                    return new Tuple<PointF[][], bool[]>(new PointF[0][], new bool[0]);
                else
                    return new Tuple<PointF[][], bool[]>(polygons, new bool[1]);
            }

            // Snapping shared coordinates first lets edges that nearly coincide land on identical
            // grid lines before Clipper sees them.
            var poly = PreProcess(polygons);
            // Each polygon is grown by one grid unit with miter joins, so shapes that only touch
            // or share an edge overlap and merge into one region instead of staying separate.
            List<List<ClipperLib.IntPoint>> resultPoly = ClipperLib.Clipper.OffsetPolygons(poly[0], 1, ClipperLib.JoinType.jtMiter, 100);
            // Union is accumulated pairwise: the running result is clipped with each next grown
            // polygon in input order.
            for (int i = 1; i < polygons.Length; i++)
            {
                var tempPoly = ClipperLib.Clipper.OffsetPolygons(poly[i], 1, ClipperLib.JoinType.jtMiter, 100);
                var clipper = new ClipperLib.Clipper();
                clipper.AddPolygons(resultPoly, ClipperLib.PolyType.ptClip);
                clipper.AddPolygons(tempPoly, ClipperLib.PolyType.ptSubject);
                var result = new List<List<ClipperLib.IntPoint>>();
                // Positive fill treats any region with winding number above zero as inside, so
                // overlapping same-direction rings count once.
                clipper.Execute(ClipperLib.ClipType.ctUnion, result, ClipperLib.PolyFillType.pftPositive,
                    ClipperLib.PolyFillType.pftPositive);
                resultPoly = result;
            }
            // Shrinking by one grid unit undoes the growth applied to each input, leaving the
            // merged outline at its original size.
            resultPoly = ClipperLib.Clipper.OffsetPolygons(resultPoly, -1, ClipperLib.JoinType.jtMiter, 100);
            // The original float polygons are passed along so result vertices can be matched back
            // to exact input geometry.
            return PostProcess(polygons, resultPoly);
        }

        public static List<List<List<ClipperLib.IntPoint>>> PreProcess(PointF[][] polygons)
        {    // for preprocessing,  also for only two polygons

            // this part is to simplify the coordinates close.  

            var coordX = new List<XYValue>();
            // Buckets are compared against their current mean, so a bucket can drift as points
            // join it; the first bucket within the threshold wins, not the closest.
            var coordY = new List<XYValue>();
            // Records, for each point in flattening order, which bucket it joined; the second pass
            // relies on visiting points in exactly the same order.
            var bucketX = new List<int>();
            var bucketY = new List<int>();
            for (int i = 0; i < polygons.Length; i++)
            {
                for (int j = 0; j < polygons[i].Length; j++)
                {
                    var targetPt = polygons[i][j];
                    var find_in_coordx = false;
                    // Linear scan over existing X buckets, so cost grows with the number of
                    // distinct coordinates times the point count.
                    for (int m = 0; m < coordX.Count; m++)
                    {
                        if (Math.Abs(coordX[m].Value - targetPt.X) <= Common.Settings.NumericThreshold)
                        {
                            coordX[m].NewValue(targetPt.X);
                            bucketX.Add(m);
                            find_in_coordx = true;
                            break;
                        }
                    }
                    // No bucket lay within the threshold, so the point opens a new one whose index
                    // equals the current count, for example 1.000 and 1.008 share a bucket with
                    // threshold 0.01 while 1.020 starts another.
                    if (!find_in_coordx)
                    {
                        bucketX.Add(coordX.Count);
                        coordX.Add(new XYValue(targetPt.X));
                    }
                    var find_in_coordy = false;
                    for (int m = 0; m < coordY.Count; m++)
                    {
                        if (Math.Abs(coordY[m].Value - targetPt.Y) <= Common.Settings.NumericThreshold)
                        {
                            coordY[m].NewValue(targetPt.Y);
                            bucketY.Add(m);
                            find_in_coordy = true;
                            break;
                        }
                    }
                    if (!find_in_coordy)
                    {
                        bucketY.Add(coordY.Count);
                        coordY.Add(new XYValue(targetPt.Y));
                    }
                }
            }
            // Quantizing only after all points are averaged makes every member of a bucket get the
            // same integer, so near-equal coordinates become exactly equal.
            for (int i = 0; i < coordX.Count; i++)
            {
                coordX[i].Integer();
            }
            for (int i = 0; i < coordY.Count; i++)
            {
                coordY[i].Integer();
            }
            // Each polygon becomes a list holding exactly one ring, the shape the Clipper offset
            // call expects.
            var poly = new List<List<List<ClipperLib.IntPoint>>>();
            // Global index into the bucket lists, advanced across polygons in step with the first
            // pass.
            var pointIndex = 0;
            for (int i = 0; i < polygons.Length; i++)
            {
                var current_pol = new List<List<ClipperLib.IntPoint>>();
                var add_temp = new List<ClipperLib.IntPoint>();
                for (int j = 0; j < polygons[i].Length; j++)
                {
                    var temp_point = new ClipperLib.IntPoint();
                    // The bucket values have drifted to their means after the first pass, so each
                    // point takes the bucket it joined in the first pass.
                    temp_point.X = coordX[bucketX[pointIndex]].IntValue;
                    temp_point.Y = coordY[bucketY[pointIndex]].IntValue;
                    add_temp.Add(temp_point);
                    pointIndex++;
                }
                current_pol.Add(add_temp);
                poly.Add(current_pol);
            }
            return poly;
        }

        /// <summary>
        /// Rebuilds float rings from Clipper output, snapping each vertex back to input geometry,
        /// then cleans and splits rings; the flag list is kept index-aligned with the ring list
        /// throughout.
        /// </summary>
        private static Tuple<PointF[][], bool[]> PostProcess(PointF[][] polygons, List<List<ClipperLib.IntPoint>> poly)
        {
            var newPolygon = new List<List<PointF>>();
            var isClockWise = new List<bool>();
            for (int i = 0; i < poly.Count; i++)
            {
                newPolygon.Add(new List<PointF>());
                for (int j = 0; j < poly[i].Count; j++)
                {
                    // Converts grid units back to float coordinates by multiplying by the
                    // threshold, the inverse of the rounding in PreProcess.
                    newPolygon[i].Add(new PointF((poly[i][j].X * Common.Settings.NumericThreshold), (poly[i][j].Y * Common.Settings.NumericThreshold)));

                    #region: Move the point slightly and calculate angles

                    // If no candidate qualifies below, the vertex keeps the scaled grid position
                    // in intersectionPt.
                    bool isFound = false;
                    PointF intersectionPt = newPolygon[i][j];
                    var intersectionPtList = new List<Tuple<float, MassPoint/* a point */, MassLine /* a line */>>();

                    // Every edge of every input polygon is tested, including the closing edge from
                    // the last point back to the first.
                    foreach (var pgs in polygons)
                    {
                        for (int k = 0; k < pgs.Length; k++)
                        {
                            var currentPt = pgs[k];
                            var nextPt = pgs[(k + 1) % pgs.Length];
                            // A cheap box test on the input vertex comes before the Euclidean
                            // distance test; both use four thresholds as the capture radius.
                            if (Math.Abs(currentPt.X - newPolygon[i][j].X) <= Common.Settings.NumericThreshold * 4 &&
                                Math.Abs(currentPt.Y - newPolygon[i][j].Y) <= Common.Settings.NumericThreshold * 4)
                            {
                                float dist_temp = new MassVector(currentPt.X - newPolygon[i][j].X,
                                    currentPt.Y - newPolygon[i][j].Y).Length;
                                if (dist_temp < Common.Settings.NumericThreshold * 4)
                                    intersectionPtList.Add(new Tuple<float, MassPoint, MassLine>(dist_temp, (MassPoint)currentPt, null));
                            }
                            // Unit direction of the input edge, used for both the perpendicular
                            // distance and the projection range below.
                            var dist = (float) Math.Sqrt((currentPt.X - nextPt.X) * (currentPt.X - nextPt.X) +
                                                         (currentPt.Y - nextPt.Y) * (currentPt.Y - nextPt.Y));
                            var dirY = (nextPt.Y - currentPt.Y) / dist;
                            var dirX = (nextPt.X - currentPt.X) / dist;
                            // Perpendicular distance from the result vertex to the infinite line
                            // through the edge, from the 2D cross product with the unit direction.
                            float dist_temp2 = Math.Abs(-(newPolygon[i][j].X - currentPt.X) * dirY +
                                                        (newPolygon[i][j].Y - currentPt.Y) * dirX);
                            if (dist_temp2 < Common.Settings.NumericThreshold * 4)
                            {
                                // Projections onto the edge direction; since the direction runs
                                // from current to next, par1 is never greater than par2, so the
                                // range check is well ordered.
                                var par1 = currentPt.X * dirX + currentPt.Y * dirY;
                                var par2 = nextPt.X * dirX + nextPt.Y * dirY;
                                var point = newPolygon[i][j].X * dirX + newPolygon[i][j].Y * dirY;
                                // The edge only counts if the vertex projects within the segment
                                // extended by three thresholds at each end, so edges of far-off
                                // lines are ignored.
                                if ((par1 - Common.Settings.NumericThreshold *3) <= point &&
                                    point <= (par2 + Common.Settings.NumericThreshold * 3))
                                    intersectionPtList.Add(new Tuple<float, MassPoint, MassLine>(dist_temp2, null,
                                        new MassLine((MassPoint)currentPt, (MassPoint)nextPt)));
                            }

                        }
                    }
                    // Candidates are sorted by distance so the nearest vertex or nearest pair of
                    // edges is chosen first.
                    var intersectionPtOrdered =
                        intersectionPtList.OrderBy(dl => dl.Item1).ToList();
                    for (var k = 0; k < intersectionPtOrdered.Count; k++)
                    {
                        // A vertex candidate reached before any usable edge pair wins outright and
                        // the vertex is moved onto that input point.
                        if (intersectionPtOrdered[k].Item2 != null)
                        {
                            intersectionPt = (PointF)intersectionPtOrdered[k].Item2;
                            isFound = true;
                            break;
                        }
                        // An edge candidate is paired only with closer edges already passed; the
                        // first non-parallel pair gives the snap point at their line intersection.
                        for (var m = 0; m < k; m++)
                        {
                            // The direction difference is wrapped into [-pi/2, pi/2) so
                            // opposite-pointing edges on the same line count as parallel, for
                            // example a difference of -pi wraps to 0.
                            var dif = intersectionPtOrdered[k].Item3.Dir - intersectionPtOrdered[m].Item3.Dir;
                            while (dif < -Math.PI / 2.0)
                                dif += (float)Math.PI;
                            while (dif >= Math.PI / 2.0)
                                dif -= (float)Math.PI;
                            // Nearly parallel edges are skipped because their intersection would
                            // be ill-defined or far away.
                            if (Math.Abs(dif) > Common.Settings.NumericAngleThreshold)
                            {
                                intersectionPt = (PointF)MassLine.Intersect(intersectionPtOrdered[k].Item3,
                                    intersectionPtOrdered[m].Item3);
                                isFound = true;
                                break;
                            }
                        }
                        if (isFound)
                            break;
                    }
                    newPolygon[i][j] = intersectionPt;

                    #endregion
                }
                // The flag is the negation of Clipper's Orientation on the grid ring, taken before
                // any cleaning below removes points.
                isClockWise.Add(!ClipperLib.Clipper.Orientation(poly[i]));
            }

            #region Post treatments
                
            // Rings are cleaned in place; j is decremented after each removal so the point that
            // slides into the same index is checked next.
            for (int i = 0; i < newPolygon.Count; i++)
            {
                for (int j = 0; j < newPolygon[i].Count; j++)
                {
                    // Stops cleaning once a ring has one point or none, since neighbours would
                    // wrap onto the point itself.
                    if (newPolygon[i].Count <= 1) break;
                    { // Begin of remove nearby coincident points
                        // A point closer than one threshold to its successor is removed, merging
                        // duplicates left by snapping.
                        var dif = newPolygon[i][(j + 1) % newPolygon[i].Count];
                        if ((new MassVector(dif.X - newPolygon[i][j].X,
                                newPolygon[i][(j + 1) % newPolygon[i].Count].Y - newPolygon[i][j].Y)).Length <=
                            Common.Settings.NumericThreshold)
                        {
                            newPolygon[i].RemoveAt(j);
                            j--;
                            continue;
                        }
                    } //end of remove nearby coincident points                
                    
                    #region: remove redundant point for polygons
                    { //begin of remove redundant points
                        // Compares the vector to the following point with the vector to the
                        // preceding point.
                        var dif = newPolygon[i][(j + 1)%newPolygon[i].Count];
                        float dirPrevX = dif.X - newPolygon[i][j].X;
                        float dirPrevY = newPolygon[i][(j + 1) % newPolygon[i].Count].Y - newPolygon[i][j].Y;
                        float dirNextX = newPolygon[i][(j + newPolygon[i].Count - 1)%newPolygon[i].Count].X -
                                         newPolygon[i][j].X;
                        float dirNextY = newPolygon[i][(j + newPolygon[i].Count - 1)%newPolygon[i].Count].Y -
                                         newPolygon[i][j].Y;
                        // When the absolute cosine of their angle is within the threshold of 1 the
                        // point is removed, which covers both straight-through points and
                        // back-tracking spikes, for example (1,0) between (0,0) and (2,0) has
                        // cosine -1.
                        if (Math.Abs(1 - Math.Abs((dirPrevX*dirNextX + dirPrevY*dirNextY)/
                            Math.Sqrt((dirPrevX*dirPrevX + dirPrevY*dirPrevY)*(dirNextX*dirNextX + dirNextY*dirNextY))))
                            <= Common.Settings.NumericThreshold)
                        {
                            newPolygon[i].RemoveAt(j);
                            j--;
                        }
                    } //end of remove redundant points
                    #endregion
                }
                // Rings left with one point or none are dropped together with their flag, and i
                // steps back so the next ring is not skipped.
                if (newPolygon[i].Count <= 1)
                {
                    newPolygon.RemoveAt(i);
                    isClockWise.RemoveAt(i);
                    i--;
                }
            }

            // A ring that revisits a vertex is split there; only the first repeated pair found in
            // a ring is handled per visit.
            for (var i = 0; i < newPolygon.Count; i++)
            {
                var foundSelfIntersection = false;
                for (var j = 0; j < newPolygon[i].Count; j++)
                {
                    // Checks every earlier vertex k against vertex j, so the first repeat found is
                    // the lowest j with a match.
                    for (var k = 0; k < j; k++)
                    {
                        if (new MassVector(newPolygon[i][k].X - newPolygon[i][j].X,
                                newPolygon[i][k].Y - newPolygon[i][j].Y).Length <= Common.Settings.NumericThreshold)
                        {
                            // The new ring takes vertices before k and from j to the end; for ring
                            // A B C D B2 E with B2 matching B, k=1 and j=4 give A B2 E.
                            var point1 = new List<PointF>();
                            for (var point1Idx = 0; point1Idx < k; point1Idx++)
                                point1.Add(newPolygon[i][point1Idx]);
                            for (var point1Idx = j; point1Idx < newPolygon[i].Count; point1Idx++)
                                point1.Add(newPolygon[i][point1Idx]);
                            // The original ring keeps only vertices k up to j-1, which is B C D in
                            // that example; j is removed first so the indices for the second
                            // removal stay valid.
                            newPolygon[i].RemoveRange(j, newPolygon[i].Count-j);
                            newPolygon[i].RemoveRange(0, k);
                            // Inserting right after i means the outer loop visits the new ring
                            // next and can split it again, while the ring kept at i is not
                            // rescanned.
                            newPolygon.Insert(i+1, point1);
                            // The split-off ring inherits the flag of the ring it came from.
                            isClockWise.Insert(i+1, isClockWise[i]);
                            foundSelfIntersection = true;
                            break;
                        }
                    }
                    if (foundSelfIntersection)
                        break;
                }
            }
            #endregion
            {
                // Converts the working lists to arrays; ring and flag counts match because every
                // removal and insertion above touched both.
                var newPolygon1 = new PointF[newPolygon.Count][];
                var isClockWise1 = isClockWise.ToArray();
                for (int i = 0; i < newPolygon1.Length; i++)
                {
                    newPolygon1[i] = newPolygon[i].ToArray();
                }
                return new Tuple<PointF[][], bool[]>(newPolygon1, isClockWise1);
            }
        }

        /// <summary>
        /// Unlike the multi-polygon overload, coordinates are rounded straight to the grid without
        /// bucket snapping, and the result is not passed through PostProcess.
        /// </summary>
        public static Tuple<PointF[][], bool[]> UnionPolygon(Tuple<PointF[][], bool[]> polygon1,
            Tuple<PointF[][], bool[]> polygon2)
        {
            // Every ring of the first operand becomes one Clipper path, each coordinate divided by
            // the threshold and rounded to the nearest grid unit.
            var poly1 = new List<List<ClipperLib.IntPoint>>();
            for (var i = 0; i < polygon1.Item1.Length; i++)
            {
                var pl = new List<ClipperLib.IntPoint>();
                for (int j = 0; j < polygon1.Item1[i].Length; j++)
                {
                    pl.Add(
                        new ClipperLib.IntPoint(
                            (long)(Math.Round(polygon1.Item1[i][j].X / Common.Settings.NumericThreshold)),
                            (long)(Math.Round(polygon1.Item1[i][j].Y / Common.Settings.NumericThreshold))));
                }
                poly1.Add(pl);
            }
            // Both operands grow by one grid unit so operands that merely touch still merge into
            // one region.
            poly1 = ClipperLib.Clipper.OffsetPolygons(poly1, 1, ClipperLib.JoinType.jtMiter, 100);
            var poly2 = new List<List<ClipperLib.IntPoint>>();
            for (var i = 0; i < polygon2.Item1.Length; i++)
            {
                var pl = new List<ClipperLib.IntPoint>();
                for (var j = 0; j < polygon2.Item1[i].Length; j++)
                {
                    pl.Add(
                        new ClipperLib.IntPoint(
                            (long)(Math.Round(polygon2.Item1[i][j].X / Common.Settings.NumericThreshold)),
                            (long)(Math.Round(polygon2.Item1[i][j].Y / Common.Settings.NumericThreshold))));
                }
                poly2.Add(pl);
            }
            poly2 = ClipperLib.Clipper.OffsetPolygons(poly2, 1, ClipperLib.JoinType.jtMiter, 100);
            var clipper = new ClipperLib.Clipper();
            // For union, which operand is clip and which is subject does not change the result.
            clipper.AddPolygons(poly1, ClipperLib.PolyType.ptClip);
            clipper.AddPolygons(poly2, ClipperLib.PolyType.ptSubject);
            var result = new List<List<ClipperLib.IntPoint>>();
            clipper.Execute(ClipperLib.ClipType.ctUnion, result, ClipperLib.PolyFillType.pftPositive,
                ClipperLib.PolyFillType.pftPositive);
            // The final shrink by one unit reverses the growth applied before the union.
            result = ClipperLib.Clipper.OffsetPolygons(result, -1, ClipperLib.JoinType.jtMiter, 100);
            var newPolygon = new PointF[result.Count][];
            var isClockWise = new bool[result.Count];
            for (var i = 0; i < newPolygon.Length; i++)
            {
                newPolygon[i] = new PointF[result[i].Count];
                for (var j = 0; j < newPolygon[i].Length; j++)
                {
                    newPolygon[i][j] = new PointF(result[i][j].X * Common.Settings.NumericThreshold,
                        result[i][j].Y * Common.Settings.NumericThreshold);
                }
                // Flag per ring, computed the same way as in PostProcess from the negated Clipper
                // orientation.
                isClockWise[i] = !ClipperLib.Clipper.Orientation(result[i]);
            }
            var notNullCount = newPolygon.Count(pt => pt != null);
            var newPolygon1 = new PointF[notNullCount][];
            var isClockWise1 = new bool[notNullCount];
            int j1 = 0;
            for (var i = 0; j1 < notNullCount; )
            {
                if (newPolygon[i] == null)
                {
                    ++i;
                    continue;
                }
                newPolygon1[j1] = newPolygon[i];
                isClockWise1[j1] = isClockWise[i];
                ++i;
                ++j1;
            }
            return new Tuple<PointF[][], bool[]>(newPolygon1, isClockWise1);
        }

        /// <summary>
        /// Both operands shrink by one grid unit before intersecting, so areas that only share an
        /// edge or a corner produce no result, and the output then grows back by one unit.
        /// </summary>
        public static Tuple<PointF[][], bool[]> IntersectPolygon(Tuple<PointF[][], bool[]> polygon1,
            Tuple<PointF[][], bool[]> polygon2)
        {
            var poly1 = new List<List<ClipperLib.IntPoint>>();
            for (var i = 0; i < polygon1.Item1.Length; i++)
            {
                var pl = new List<ClipperLib.IntPoint>();
                for (var j = 0; j < polygon1.Item1[i].Length; j++)
                {
                    pl.Add(
                        new ClipperLib.IntPoint(
                            (long)(Math.Round(polygon1.Item1[i][j].X / Common.Settings.NumericThreshold)),
                            (long)(Math.Round(polygon1.Item1[i][j].Y / Common.Settings.NumericThreshold))));
                }
                poly1.Add(pl);
            }
            // Shrinking the first operand by one grid unit pulls its edges inward.
            poly1 = ClipperLib.Clipper.OffsetPolygons(poly1, -1, ClipperLib.JoinType.jtMiter, 100);
            var poly2 = new List<List<ClipperLib.IntPoint>>();
            for (var i = 0; i < polygon2.Item1.Length; i++)
            {
                var pl = new List<ClipperLib.IntPoint>();
                for (var j = 0; j < polygon2.Item1[i].Length; j++)
                {
                    pl.Add(
                        new ClipperLib.IntPoint(
                            (long)(Math.Round(polygon2.Item1[i][j].X / Common.Settings.NumericThreshold)),
                            (long)(Math.Round(polygon2.Item1[i][j].Y / Common.Settings.NumericThreshold))));
                }
                poly2.Add(pl);
            }
            poly2 = ClipperLib.Clipper.OffsetPolygons(poly2, -1, ClipperLib.JoinType.jtMiter, 100);
            var clipper = new ClipperLib.Clipper();
            clipper.AddPolygons(poly1, ClipperLib.PolyType.ptClip);
            clipper.AddPolygons(poly2, ClipperLib.PolyType.ptSubject);
            var result = new List<List<ClipperLib.IntPoint>>();
            clipper.Execute(ClipperLib.ClipType.ctIntersection, result, ClipperLib.PolyFillType.pftPositive,
                ClipperLib.PolyFillType.pftPositive);
            // Growing the result restores the size lost by shrinking the operands before the
            // intersection.
            result = ClipperLib.Clipper.OffsetPolygons(result, 1, ClipperLib.JoinType.jtMiter, 100);
            var newPolygon = new PointF[result.Count][];
            var isClockWise = new bool[result.Count];
            for (var i = 0; i < newPolygon.Length; i++)
            {
                newPolygon[i] = new PointF[result[i].Count];
                for (var j = 0; j < newPolygon[i].Length; j++)
                {
                    newPolygon[i][j] = new PointF(result[i][j].X * Common.Settings.NumericThreshold,
                        result[i][j].Y * Common.Settings.NumericThreshold);
                }
                isClockWise[i] = !ClipperLib.Clipper.Orientation(result[i]);
            }
            var notNullCount = newPolygon.Count(pt => pt != null);
            var newPolygon1 = new PointF[notNullCount][];
            var isClockWise1 = new bool[notNullCount];
            int j1 = 0;
            for (var i = 0; j1 < notNullCount; )
            {
                if (newPolygon[i] == null)
                {
                    ++i;
                    continue;
                }
                newPolygon1[j1] = newPolygon[i];
                isClockWise1[j1] = isClockWise[i];
                ++i;
                ++j1;
            }
            return new Tuple<PointF[][], bool[]>(newPolygon1, isClockWise1);
        }

        /// <summary>
        /// Subtracts the second operand from the first; the first shrinks by one grid unit and the
        /// second grows by one, so a shared boundary is cut away cleanly before the result grows
        /// back.
        /// </summary>
        public static Tuple<PointF[][], bool[]> DifferencePolygon(Tuple<PointF[][], bool[]> polygon1,
            Tuple<PointF[][], bool[]> polygon2)
        {
            var poly1 = new List<List<ClipperLib.IntPoint>>();
            for (var i = 0; i < polygon1.Item1.Length; i++)
            {
                var pl = new List<ClipperLib.IntPoint>();
                for (var j = 0; j < polygon1.Item1[i].Length; j++)
                {
                    pl.Add(
                        new ClipperLib.IntPoint(
                            (long)(Math.Round(polygon1.Item1[i][j].X / Common.Settings.NumericThreshold)),
                            (long)(Math.Round(polygon1.Item1[i][j].Y / Common.Settings.NumericThreshold))));
                }
                poly1.Add(pl);
            }
            // Shrinking the subject keeps its boundary from lining up exactly with the clip edges.
            poly1 = ClipperLib.Clipper.OffsetPolygons(poly1, -1, ClipperLib.JoinType.jtMiter, 100);
            var poly2 = new List<List<ClipperLib.IntPoint>>();
            for (var i = 0; i < polygon2.Item1.Length; i++)
            {
                var pl = new List<ClipperLib.IntPoint>();
                for (var j = 0; j < polygon2.Item1[i].Length; j++)
                {
                    pl.Add(
                        new ClipperLib.IntPoint(
                            (long)(Math.Round(polygon2.Item1[i][j].X / Common.Settings.NumericThreshold)),
                            (long)(Math.Round(polygon2.Item1[i][j].Y / Common.Settings.NumericThreshold))));
                }
                poly2.Add(pl);
            }
            // Growing the clip makes it cover the subject edges that it only touches.
            poly2 = ClipperLib.Clipper.OffsetPolygons(poly2, 1, ClipperLib.JoinType.jtMiter, 100);
            var clipper = new ClipperLib.Clipper();
            // Here the roles matter: the first operand is the subject and the second is removed
            // from it.
            clipper.AddPolygons(poly1, ClipperLib.PolyType.ptSubject);
            clipper.AddPolygons(poly2, ClipperLib.PolyType.ptClip);
            var result = new List<List<ClipperLib.IntPoint>>();
            clipper.Execute(ClipperLib.ClipType.ctDifference, result, ClipperLib.PolyFillType.pftPositive,
                ClipperLib.PolyFillType.pftPositive);
            // Growing the result by one unit restores the size lost when the subject was shrunk.
            result = ClipperLib.Clipper.OffsetPolygons(result, 1, ClipperLib.JoinType.jtMiter, 100);
            var newPolygon = new PointF[result.Count][];
            var isClockWise = new bool[result.Count];
            for (var i = 0; i < newPolygon.Length; i++)
            {
                newPolygon[i] = new PointF[result[i].Count];
                for (var j = 0; j < newPolygon[i].Length; j++)
                {
                    newPolygon[i][j] = new PointF(result[i][j].X * Common.Settings.NumericThreshold,
                        result[i][j].Y * Common.Settings.NumericThreshold);
                }
                isClockWise[i] = !ClipperLib.Clipper.Orientation(result[i]);
            }
            var notNullCount = newPolygon.Count(pt => pt != null);
            var newPolygon1 = new PointF[notNullCount][];
            var isClockWise1 = new bool[notNullCount];
            int j1 = 0;
            for (var i = 0; j1 < notNullCount; )
            {
                if (newPolygon[i] == null)
                {
                    ++i;
                    continue;
                }
                newPolygon1[j1] = newPolygon[i];
                isClockWise1[j1] = isClockWise[i];
                ++i;
                ++j1;
            }
            return new Tuple<PointF[][], bool[]>(newPolygon1, isClockWise1);
        }

        /// <summary>
        /// Both operands shrink by one grid unit before the exclusive-or and the result grows back
        /// by one, mirroring the intersection handling.
        /// </summary>
        public static Tuple<PointF[][], bool[]> XorPolygon(Tuple<PointF[][], bool[]> polygon1,
            Tuple<PointF[][], bool[]> polygon2)
        {
            var poly1 = new List<List<ClipperLib.IntPoint>>();
            for (var i = 0; i < polygon1.Item1.Length; i++)
            {
                var pl = new List<ClipperLib.IntPoint>();
                for (var j = 0; j < polygon1.Item1[i].Length; j++)
                {
                    pl.Add(
                        new ClipperLib.IntPoint(
                            (long)(Math.Round(polygon1.Item1[i][j].X / Common.Settings.NumericThreshold)),
                            (long)(Math.Round(polygon1.Item1[i][j].Y / Common.Settings.NumericThreshold))));
                }
                poly1.Add(pl);
            }
            // Shrinking the first operand matches the shrink applied to the second one below.
            poly1 = ClipperLib.Clipper.OffsetPolygons(poly1, -1, ClipperLib.JoinType.jtMiter, 100);
            var poly2 = new List<List<ClipperLib.IntPoint>>();
            for (var i = 0; i < polygon2.Item1.Length; i++)
            {
                var pl = new List<ClipperLib.IntPoint>();
                for (var j = 0; j < polygon2.Item1[i].Length; j++)
                {
                    pl.Add(
                        new ClipperLib.IntPoint(
                            (long)(Math.Round(polygon2.Item1[i][j].X / Common.Settings.NumericThreshold)),
                            (long)(Math.Round(polygon2.Item1[i][j].Y / Common.Settings.NumericThreshold))));
                }
                poly2.Add(pl);
            }
            poly2 = ClipperLib.Clipper.OffsetPolygons(poly2, -1, ClipperLib.JoinType.jtMiter, 100);
            var clipper = new ClipperLib.Clipper();
            clipper.AddPolygons(poly1, ClipperLib.PolyType.ptSubject);
            clipper.AddPolygons(poly2, ClipperLib.PolyType.ptClip);
            var result = new List<List<ClipperLib.IntPoint>>();
            clipper.Execute(ClipperLib.ClipType.ctXor, result, ClipperLib.PolyFillType.pftPositive,
                ClipperLib.PolyFillType.pftPositive);
            // Growing the result restores the size lost by shrinking both operands.
            result = ClipperLib.Clipper.OffsetPolygons(result, 1, ClipperLib.JoinType.jtMiter, 100);
            var newPolygon = new PointF[result.Count][];
            var isClockWise = new bool[result.Count];
            for (var i = 0; i < newPolygon.Length; i++)
            {
                newPolygon[i] = new PointF[result[i].Count];
                for (var j = 0; j < newPolygon[i].Length; j++)
                {
                    newPolygon[i][j] = new PointF(result[i][j].X * Common.Settings.NumericThreshold,
                        result[i][j].Y * Common.Settings.NumericThreshold);
                }
                isClockWise[i] = !ClipperLib.Clipper.Orientation(result[i]);
            }
            var notNullCount = newPolygon.Count(pt => pt != null);
            var newPolygon1 = new PointF[notNullCount][];
            var isClockWise1 = new bool[notNullCount];
            int j1 = 0;
            for (var i = 0; j1 < notNullCount; )
            {
                if (newPolygon[i] == null)
                {
                    ++i;
                    continue;
                }
                newPolygon1[j1] = newPolygon[i];
                isClockWise1[j1] = isClockWise[i];
                ++i;
                ++j1;
            }
            return new Tuple<PointF[][], bool[]>(newPolygon1, isClockWise1);
        }
    }
}
