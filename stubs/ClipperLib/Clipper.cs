// Stand-in for the missing part of the old Clipper library (Clipper 4.x, not served by any registry): the
// members of its Clipper class this project calls. The polygon work is handed to the Clipper2 package.
// As in Clipper 4, rings of positive area are outlines and rings of negative area are holes, and output
// has no collinear corners.
using System.Collections.Generic;
using C2 = Clipper2Lib;

namespace ClipperLib
{
    public class Clipper
    {
        private readonly C2.Paths64 subjects = new C2.Paths64();
        private readonly C2.Paths64 clips = new C2.Paths64();

        public void AddPolygon(List<IntPoint> pg, PolyType polyType)
        {
            (polyType == PolyType.ptSubject ? subjects : clips).Add(ToPath(pg));
        }

        public void AddPolygons(List<List<IntPoint>> ppg, PolyType polyType)
        {
            foreach (var pg in ppg)
                AddPolygon(pg, polyType);
        }

        /// <summary>
        /// Clipper2 takes one fill rule for both operands; every caller passes the same rule twice.
        /// </summary>
        public bool Execute(ClipType clipType, List<List<IntPoint>> solution, PolyFillType subjFillType,
            PolyFillType clipFillType)
        {
            var c = new C2.Clipper64 { PreserveCollinear = false };
            c.AddSubject(subjects);
            c.AddClip(clips);
            var result = new C2.Paths64();
            // PolyFillType and FillRule list the same rules in the same order.
            bool done = c.Execute(ToClipType(clipType), (C2.FillRule)subjFillType, result);
            solution.Clear();
            solution.AddRange(ToPolygons(result));
            return done;
        }

        /// <summary>
        /// True when the ring's signed area is zero or positive (an outline rather than a hole).
        /// </summary>
        public static bool Orientation(List<IntPoint> poly)
        {
            return C2.Clipper.IsPositive(ToPath(poly));
        }

        /// <summary>
        /// As in Clipper 4, each ring moves along its own normal: rings of positive area grow by delta and rings
        /// of negative area shrink, and a union with positive fill then settles overlaps and drops what is left
        /// with negative winding only. Clipper2 would turn a whole set by the orientation of its lowest ring, so
        /// each ring is offset alone as a positive ring and turned back afterwards.
        /// </summary>
        public static List<List<IntPoint>> OffsetPolygons(List<List<IntPoint>> poly, double delta, JoinType jointype,
            double MiterLimit)
        {
            var join = jointype == JoinType.jtRound ? C2.JoinType.Round
                : jointype == JoinType.jtSquare ? C2.JoinType.Square : C2.JoinType.Miter;
            var rings = new C2.Paths64();
            foreach (var pg in poly)
            {
                var path = ToPath(pg);
                bool positive = C2.Clipper.IsPositive(path);
                var offset = new C2.ClipperOffset(MiterLimit);
                offset.AddPath(positive ? path : C2.Clipper.ReversePath(path), join, C2.EndType.Polygon);
                var moved = new C2.Paths64();
                offset.Execute(positive ? delta : -delta, moved);
                foreach (var p in moved)
                    rings.Add(positive ? p : C2.Clipper.ReversePath(p));
            }
            var c = new C2.Clipper64 { PreserveCollinear = false };
            c.AddSubject(rings);
            var result = new C2.Paths64();
            c.Execute(C2.ClipType.Union, C2.FillRule.Positive, result);
            return ToPolygons(result);
        }

        private static C2.ClipType ToClipType(ClipType clipType)
        {
            switch (clipType)
            {
                case ClipType.ctIntersection:
                    return C2.ClipType.Intersection;
                case ClipType.ctUnion:
                    return C2.ClipType.Union;
                case ClipType.ctDifference:
                    return C2.ClipType.Difference;
                default:
                    return C2.ClipType.Xor;
            }
        }

        private static C2.Path64 ToPath(List<IntPoint> pg)
        {
            var path = new C2.Path64(pg.Count);
            foreach (var p in pg)
                path.Add(new C2.Point64(p.X, p.Y));
            return path;
        }

        private static List<List<IntPoint>> ToPolygons(C2.Paths64 paths)
        {
            var polygons = new List<List<IntPoint>>(paths.Count);
            foreach (var path in paths)
            {
                var pg = new List<IntPoint>(path.Count);
                foreach (var p in path)
                    pg.Add(new IntPoint(p.X, p.Y));
                polygons.Add(pg);
            }
            return polygons;
        }
    }
}
