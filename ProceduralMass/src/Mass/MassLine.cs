/*
 * Represents a 2D segment between two MassPoints and provides the geometry used to snap, merge and
 * clip segments: direction and length, parallel, collinear and orthogonal tests, snap offsets,
 * overlap, union, common part and crossing tests. Most tests follow the same path. They compare
 * Dir values against Settings.NumericAngleThreshold at 0, π and 2π, then measure a point's
 * perpendicular offset from the first line's infinite extension, then project endpoints onto a
 * direction and compare those scalar positions using Settings.NumericThreshold as the tolerance.
 * Dir and Length are recomputed from the points on every read.
 */
using System;

namespace ProceduralMass.Mass
{
    public class MassLine
    {
        public MassLine(MassPoint pt1, MassPoint pt2)
        {
            Point1 = pt1;
            Point2 = pt2;
        }

        public MassPoint Point1 { get; set; }

        public MassPoint Point2 { get; set; }

        /// <summary>
        /// Angle in radians from Point1 to Point2, in the -π..π range that Math.Atan2 returns; a
        /// zero-length line gives 0.
        /// </summary>
        public float Dir
        {
            get
            {
                return (float)Math.Atan2(Point2.Y - Point1.Y, Point2.X - Point1.X);
            }
        }

        public float Length
        {
            get
            {
                float dX = Point2.X - Point1.X;
                float dY = Point2.Y - Point1.Y;
                return (float)Math.Sqrt(dX * dX + dY * dY);
            }
        }

        /// <summary>
        /// True for parallel lines whether they point the same way or opposite ways. Each Dir lies
        /// in -π..π, so the absolute difference lies in 0..2π, and the three checks cover equal,
        /// opposite and wrapped-equal angles. For example, Dir π/2 against -π/2 differs by π and
        /// counts as the same direction.
        /// </summary>
        public static bool IsSameDirection(MassLine line1, MassLine line2)
        {
            float dir = Math.Abs(line1.Dir - line2.Dir);
            if (dir <= Common.Settings.NumericAngleThreshold)
                return true;
            if (Math.Abs(dir - Math.PI) <= Common.Settings.NumericAngleThreshold)
                return true;
            if (Math.Abs(dir - 2 * Math.PI) <= Common.Settings.NumericAngleThreshold)
                return true;

            return false;
        }

        /// <summary>
        /// Measures line2.Point1 against line1's infinite extension along the unit normal (-sin
        /// Dir, cos Dir). dist is signed, and diff is dist times that normal, so shifting line1 by
        /// diff makes it pass through line2.Point1. Example: line1 (0,0)-(1,0) has Dir 0;
        /// line2.Point1 at (3,2) gives dist 2, diff (0,2) and a result of 2.
        /// </summary>
        public static float SnapLine(MassLine line1, MassLine line2, out MassVector diff)
        {
            double dist = -(line2.Point1.X - line1.Point1.X) * Math.Sin(line1.Dir)
                          + (line2.Point1.Y - line1.Point1.Y) * Math.Cos(line1.Dir);

            diff = new MassVector();
            diff.X = (float)(-dist * Math.Sin(line1.Dir));
            diff.Y = (float)(dist * Math.Cos(line1.Dir));

            return (float)Math.Abs(dist);
        }

        /// <summary>
        /// Same measure seen from pt: dist is the offset of line.Point1 from pt along the normal,
        /// so moving pt by diff puts it on the infinite extension of line.
        /// </summary>
        public static float SnapLine(MassPoint pt, MassLine line, out MassVector diff)
        {
            double dist = -(line.Point1.X - pt.X) * Math.Sin(line.Dir)
                          + (line.Point1.Y - pt.Y) * Math.Cos(line.Dir);

            diff = new MassVector();
            diff.X = (float)(-dist * Math.Sin(line.Dir));
            diff.Y = (float)(dist * Math.Cos(line.Dir));

            return (float)Math.Abs(dist);
        }

        /// <summary>
        /// For a line1 already displaced by line1Diff. The offset is taken from the displaced
        /// position, and diff is the total translation (old shift plus new normal shift). Its
        /// length is returned, not the perpendicular distance alone.
        /// </summary>
        public static float SnapLine(MassLine line1, MassVector line1Diff, MassLine line2, out MassVector diff)
        {
            double dist = -(line2.Point1.X - line1.Point1.X - line1Diff.X) * Math.Sin(line1.Dir)
                          + (line2.Point1.Y - line1.Point1.Y - line1Diff.Y) * Math.Cos(line1.Dir);

            diff = new MassVector();
            diff.X = (float)(-dist * Math.Sin(line1.Dir) + line1Diff.X);
            diff.Y = (float)(dist * Math.Cos(line1.Dir) + line1Diff.Y);

            return diff.Length;
        }

        /// <summary>
        /// Finds the closest pair of endpoints; diff points from that pair's line1 endpoint to its
        /// line2 endpoint. On equal distances, the pair checked first wins.
        /// </summary>
        public static float SnapPoint(MassLine line1, MassLine line2, out MassVector diff)
        {
            diff = new MassVector();
            float dist = float.MaxValue;
            SnapPoint(line1.Point1, line2.Point1, ref dist, ref diff);
            SnapPoint(line1.Point1, line2.Point2, ref dist, ref diff);
            SnapPoint(line1.Point2, line2.Point1, ref dist, ref diff);
            SnapPoint(line1.Point2, line2.Point2, ref dist, ref diff);
            return dist;
        }

        public static float SnapPoint(MassPoint pt, MassLine line, out MassVector diff)
        {
            diff = new MassVector();
            float dist = float.MaxValue;
            SnapPoint(pt, line.Point1, ref dist, ref diff);
            SnapPoint(pt, line.Point2, ref dist, ref diff);
            return dist;
        }

        /// <summary>
        /// Replaces dist and diff only when this pair is strictly closer, so the float.MaxValue
        /// seed is always replaced by the first pair.
        /// </summary>
        private static void SnapPoint(MassPoint pt1, MassPoint pt2, ref float dist, ref MassVector diff)
        {
            float dX = pt2.X - pt1.X;
            float dY = pt2.Y - pt1.Y;
            float curDist = (float)Math.Sqrt(dX * dX + dY * dY);
            if (curDist < dist)
            {
                dist = curDist;
                diff = new MassVector(dX, dY);
            }
        }

        /// <summary>
        /// True only for collinear segments whose shared stretch is longer than NumericThreshold.
        /// sameDir tells whether they point the same way; it is false both for opposite lines and
        /// for non-parallel ones.
        /// </summary>
        public static bool IsOverlapped(MassLine line1, MassLine line2, out bool sameDir)
        {
            sameDir = false;
            float dir = Math.Abs(line1.Dir - line2.Dir);
            if (dir <= Common.Settings.NumericAngleThreshold)
                sameDir = true;
            else if (Math.Abs(dir - Math.PI) <= Common.Settings.NumericAngleThreshold)
                sameDir = false;
            else if (Math.Abs(dir - 2 * Math.PI) <= Common.Settings.NumericAngleThreshold)
                sameDir = true;
            else
                return false;

            // Perpendicular distance of line2.Point1 from line1's infinite extension; beyond the
            // tolerance the lines are parallel but not collinear.
            float dist = Math.Abs(
                -(line2.Point1.X - line1.Point1.X) * (float)Math.Sin(line1.Dir)
                + (line2.Point1.Y - line1.Point1.Y) * (float)Math.Cos(line1.Dir));
            if (dist > Common.Settings.NumericThreshold)
                return false;

            // Projections onto each line's own direction, so x1 < x2 and x3 < x4, each pair apart
            // by that segment's length.
            float x1 = line1.Point1.X * (float)Math.Cos(line1.Dir)
                + line1.Point1.Y * (float)Math.Sin(line1.Dir);
            float x2 = line1.Point2.X * (float)Math.Cos(line1.Dir)
                + line1.Point2.Y * (float)Math.Sin(line1.Dir);
            float x3 = line2.Point1.X * (float)Math.Cos(line2.Dir)
                + line2.Point1.Y * (float)Math.Sin(line2.Dir);
            float x4 = line2.Point2.X * (float)Math.Cos(line2.Dir)
                + line2.Point2.Y * (float)Math.Sin(line2.Dir);
            // For opposite lines, negating and swapping puts line2's projections on line1's axis
            // in increasing order. Example: line1 (0,0)-(4,0) and line2 (5,0)-(2,0) with Dir π
            // give x3 -5 and x4 -2, which become 2 and 5.
            if (!sameDir)
            {
                float xt = x3;
                x3 = -x4;
                x4 = -xt;
            }

            // Subtracting the tolerance means segments that only touch end to end do not count. In
            // the example, 0 <= 5 and 2 <= 4, so the segments overlap.
            if (x1 <= x4 - Common.Settings.NumericThreshold
                && x3 <= x2 - Common.Settings.NumericThreshold)
                return true;

            return false;
        }

        /// <summary>
        /// Merges two collinear segments into one that spans both. Returns null when they are not
        /// collinear or leave a gap wider than NumericThreshold. Because the tolerance is added
        /// here, touching and near-touching segments merge, unlike in IsOverlapped.
        /// </summary>
        public static MassLine UnionLine(MassLine line1, MassLine line2)
        {
            bool sameDir = false;
            float dir = Math.Abs(line1.Dir - line2.Dir);
            if (dir <= Common.Settings.NumericAngleThreshold)
                sameDir = true;
            else if (Math.Abs(dir - Math.PI) <= Common.Settings.NumericAngleThreshold)
                sameDir = false;
            else if (Math.Abs(dir - 2 * Math.PI) <= Common.Settings.NumericAngleThreshold)
                sameDir = true;
            else
                return null;

            float dist = Math.Abs(
                -(line2.Point1.X - line1.Point1.X) * (float)Math.Sin(line1.Dir)
                + (line2.Point1.Y - line1.Point1.Y) * (float)Math.Cos(line1.Dir));
            if (dist > Common.Settings.NumericThreshold)
                return null;

            float x1 = line1.Point1.X * (float)Math.Cos(line1.Dir)
                + line1.Point1.Y * (float)Math.Sin(line1.Dir);
            float x2 = line1.Point2.X * (float)Math.Cos(line1.Dir)
                + line1.Point2.Y * (float)Math.Sin(line1.Dir);
            float x3 = line2.Point1.X * (float)Math.Cos(line2.Dir)
                + line2.Point1.Y * (float)Math.Sin(line2.Dir);
            float x4 = line2.Point2.X * (float)Math.Cos(line2.Dir)
                + line2.Point2.Y * (float)Math.Sin(line2.Dir);
            // Endpoints are swapped together with the projections so each point stays paired with
            // its value.
            MassPoint pt3 = line2.Point1;
            MassPoint pt4 = line2.Point2;
            if (!sameDir)
            {
                float xt = x3;
                x3 = -x4;
                x4 = -xt;
                MassPoint pt = pt3;
                pt3 = pt4;
                pt4 = pt;
            }

            if (x1 <= x4 + Common.Settings.NumericThreshold
                && x3 <= x2 + Common.Settings.NumericThreshold)
            {
                // Takes the endpoint with the smaller start and the one with the larger end; the
                // earlier example gives (0,0) from line1 and (5,0) from line2, keeping line1's
                // direction.
                MassPoint pt1 = x1 < x3 ? line1.Point1 : pt3;
                MassPoint pt2 = x2 > x4 ? line1.Point2 : pt4;
                return new MassLine(pt1, pt2);
            }

            return null;
        }

        /// <summary>
        /// Returns the common part of two collinear segments. Returns null when they are not
        /// collinear, share no more than NumericThreshold, or point opposite ways while
        /// requireSameDir is set.
        /// </summary>
        public static MassLine IntersectLine(MassLine line1, MassLine line2, bool requireSameDir = false)
        {
            bool sameDir = false;
            float dir = Math.Abs(line1.Dir - line2.Dir);
            if (dir <= Common.Settings.NumericAngleThreshold)
                sameDir = true;
            else if (Math.Abs(dir - Math.PI) <= Common.Settings.NumericAngleThreshold)
                sameDir = false;
            else if (Math.Abs(dir - 2 * Math.PI) <= Common.Settings.NumericAngleThreshold)
                sameDir = true;
            else
                return null;

            if (requireSameDir && !sameDir)
                return null;

            float dist = Math.Abs(
                -(line2.Point1.X - line1.Point1.X) * (float)Math.Sin(line1.Dir)
                + (line2.Point1.Y - line1.Point1.Y) * (float)Math.Cos(line1.Dir));
            if (dist > Common.Settings.NumericThreshold)
                return null;

            float x1 = line1.Point1.X * (float)Math.Cos(line1.Dir)
                + line1.Point1.Y * (float)Math.Sin(line1.Dir);
            float x2 = line1.Point2.X * (float)Math.Cos(line1.Dir)
                + line1.Point2.Y * (float)Math.Sin(line1.Dir);
            float x3 = line2.Point1.X * (float)Math.Cos(line2.Dir)
                + line2.Point1.Y * (float)Math.Sin(line2.Dir);
            float x4 = line2.Point2.X * (float)Math.Cos(line2.Dir)
                + line2.Point2.Y * (float)Math.Sin(line2.Dir);
            MassPoint pt3 = line2.Point1;
            MassPoint pt4 = line2.Point2;
            if (!sameDir)
            {
                float xt = x3;
                x3 = -x4;
                x4 = -xt;
                MassPoint pt = pt3;
                pt3 = pt4;
                pt4 = pt;
            }

            if (x1 <= x4 - Common.Settings.NumericThreshold
                && x3 <= x2 - Common.Settings.NumericThreshold)
            {
                // Takes the larger start and the smaller end; the earlier example gives
                // (2,0)-(4,0).
                MassPoint pt1 = x1 > x3 ? line1.Point1 : pt3;
                MassPoint pt2 = x2 < x4 ? line1.Point2 : pt4;
                return new MassLine(pt1, pt2);
            }

            return null;
        }

        /// <summary>
        /// Crossing point of the two infinite lines by the determinant formula, whether or not the
        /// segments reach it. dInv is the denominator and is zero for parallel lines, so the float
        /// division then gives infinite or NaN coordinates instead of throwing.
        /// </summary>
        public static MassPoint Intersect(MassLine line1, MassLine line2)
        {
            float x1 = line1.Point1.X;
            float x2 = line1.Point2.X;
            float x3 = line2.Point1.X;
            float x4 = line2.Point2.X;
            float y1 = line1.Point1.Y;
            float y2 = line1.Point2.Y;
            float y3 = line2.Point1.Y;
            float y4 = line2.Point2.Y;
            float dInv = (x1 - x2) * (y3 - y4) - (y1 - y2) * (x3 - x4);
            return new MassPoint(
                ((x1 * y2 - y1 * x2) * (x3 - x4) - (x1 - x2) * (x3 * y4 - y3 * x4)) / dInv,
                ((x1 * y2 - y1 * x2) * (y3 - y4) - (y1 - y2) * (x3 * y4 - y3 * x4)) / dInv);
        }

        /// <summary>
        /// True when point lies within NumericThreshold of this segment: first near its infinite
        /// extension, then between the endpoint projections, with the tolerance added at both ends.
        /// </summary>
        public bool IsInside(MassPoint point)
        {
            float dist = Math.Abs(
                -(point.X - Point1.X) * (float)Math.Sin(Dir)
                + (point.Y - Point1.Y) * (float)Math.Cos(Dir));
            if (dist > Common.Settings.NumericThreshold)
                return false;

            float x1 = Point1.X * (float)Math.Cos(Dir) + Point1.Y * (float)Math.Sin(Dir);
            float x2 = Point2.X * (float)Math.Cos(Dir) + Point2.Y * (float)Math.Sin(Dir);
            float x3 = point.X * (float)Math.Cos(Dir) + point.Y * (float)Math.Sin(Dir);

            if (x1 - Common.Settings.NumericThreshold <= x3 && x3 <= x2 + Common.Settings.NumericThreshold)
                return true;
            return false;
        }

        /// <summary>
        /// True when the directions differ by about π/2 or 3π/2, the two values a 0..2π difference
        /// takes for perpendicular lines.
        /// </summary>
        public static bool IsOrthogonalDirection(MassLine line1, MassLine line2)
        {
            float dir = Math.Abs(line1.Dir - line2.Dir);
            if (Math.Abs(dir - 0.5 * Math.PI) <= Common.Settings.NumericAngleThreshold)
                return true;
            if (Math.Abs(dir - (Math.PI + 0.5 * Math.PI)) <= Common.Settings.NumericAngleThreshold)
                return true;
            return false;
        }

        /// <summary>
        /// True for collinear lines: parallel in either direction, with line2.Point1 on line1's
        /// infinite extension. Segment extents are not compared.
        /// </summary>
        public static bool IsAlignment(MassLine line1, MassLine line2)
        {
            float dir = Math.Abs(line1.Dir - line2.Dir);
            if (dir <= Common.Settings.NumericAngleThreshold
                || Math.Abs(dir - Math.PI) <= Common.Settings.NumericAngleThreshold
                || Math.Abs(dir - 2 * Math.PI) <= Common.Settings.NumericAngleThreshold)
            {
                float dist = Math.Abs(
                    -(line2.Point1.X - line1.Point1.X) * (float)Math.Sin(line1.Dir)
                    + (line2.Point1.Y - line1.Point1.Y) * (float)Math.Cos(line1.Dir));
                return (dist <= Common.Settings.NumericThreshold);
            }
            return false;
        }

        /// <summary>
        /// True when point lies within NumericThreshold of line's infinite extension, anywhere
        /// along it.
        /// </summary>
        public static bool IsAlignment(MassLine line, MassPoint point)
        {
            float dist = Math.Abs(
                -(point.X - line.Point1.X) * (float)Math.Sin(line.Dir)
                + (point.Y - line.Point1.Y) * (float)Math.Cos(line.Dir));
            return (dist <= Common.Settings.NumericThreshold);
        }

        /// <summary>
        /// Tests whether two segments cross by checking sides: neither segment may have both
        /// endpoints strictly on the same side of the other's infinite line. An endpoint within
        /// NumericThreshold counts as side 0, so touching segments count as intersecting. Example:
        /// (0,0)-(2,0) against (1,-1)-(1,1) gives sides -1 and 1 both ways, so the result is true.
        /// </summary>
        public static bool IsIntersect(MassLine line1, MassLine line2)
        {
            // Cross product of line1's vector with each line2 endpoint's offset; dividing by
            // line1.Length below turns it into a signed perpendicular distance.
            float dist = -(line2.Point1.X - line1.Point1.X) * (line1.Point2.Y - line1.Point1.Y)
                          + (line2.Point1.Y - line1.Point1.Y) * (line1.Point2.X - line1.Point1.X);
            float dist2 = -(line2.Point2.X - line1.Point1.X) * (line1.Point2.Y - line1.Point1.Y)
                          + (line2.Point2.Y - line1.Point1.Y) * (line1.Point2.X - line1.Point1.X);

            int side = GetSide(dist / line1.Length);
            int side2 = GetSide(dist2 / line1.Length);
            // A product of 1 needs both sides nonzero and equal; -1 or 0 goes on to the next
            // check.
            if (side * side2 == 1)
                return false;

            dist = -(line1.Point1.X - line2.Point1.X) * (line2.Point2.Y - line2.Point1.Y)
                          + (line1.Point1.Y - line2.Point1.Y) * (line2.Point2.X - line2.Point1.X);
            dist2 = -(line1.Point2.X - line2.Point1.X) * (line2.Point2.Y - line2.Point1.Y)
                          + (line1.Point2.Y - line2.Point1.Y) * (line2.Point2.X - line2.Point1.X);

            side = GetSide(dist / line2.Length);
            side2 = GetSide(dist2 / line2.Length);
            if (side * side2 == 1)
                return false;

            return true;
        }

        /// <summary>
        /// Maps a signed distance to -1, 0 or 1; values inside NumericThreshold count as on the
        /// line.
        /// </summary>
        private static int GetSide(float f)
        {
            if (Math.Abs(f) < Common.Settings.NumericThreshold)
                return 0;
            return Math.Sign(f);
        }
    }
}
