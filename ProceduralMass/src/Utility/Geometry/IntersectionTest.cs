using System;
using System.Drawing;
using ProceduralMass.Common;

namespace ProceduralMass.Utility.Geometry
{
    /// <summary>
    /// [PROCEDURAL] Test intersection between two shapes.
    /// </summary>
    public static class IntersectionTest
    {
        #region Definitions

        /// <summary>
        /// Types of the test shapes.
        /// </summary>
        public enum ShapeType
        {
            /// <summary>
            /// The vertices of the polygons must be CCW.
            /// </summary>
            ConvexPolygon,
            Circle,
            CircleSector,
        }
        #endregion

        #region Intersections of convex shapes

        /// <summary>
        /// Do two polygons intersect?
        /// The vertices should be in CCW sequence. The polygons should be convex.
        /// Boundaries that only touch do not count as intersecting.
        /// </summary>
        public static bool IntersectionConvexPolygonConvexPolygon(PointF[] shape1, PointF[] shape2)
        {
            // If there is a separating line between the two polygons, they are separable.
            for (int i = 0; i < shape1.Length; i++)
            {
                PointF p = shape1[i];
                PointF q = shape1[(i + 1) % shape1.Length];
                float dx = q.X - p.X;
                float dy = q.Y - p.Y;
                // The side on which the first later vertex off the edge line lies marks the inner side of edge p→q. It is
                // used instead of relying on CCW order, and a degenerate edge gives false.
                bool sign = InnerSide(shape1, i, dx, dy) > 0;

                bool separable = true;

                for (int j = 0; j < shape2.Length; j++)
                {
                    float v = -(shape2[j].X - p.X) * dy + (shape2[j].Y - p.Y) * dx;

                    // Odd sign means separable.
                    if (!sign || v > Settings.NumericThreshold)
                    {
                        if (sign || v < -Settings.NumericThreshold)
                        {
                            separable = false;
                            break;
                        }
                    }
                }

                // Separating line found. They are not intersecting.
                if (separable) return false;
            }

            // The same test is run with the edges of the second polygon. For convex shapes, the
            // edges of both polygons are enough candidate separating lines.
            for (int i = 0; i < shape2.Length; i++)
            {
                PointF p = shape2[i];
                PointF q = shape2[(i + 1) % shape2.Length];
                float dx = q.X - p.X;
                float dy = q.Y - p.Y;
                bool sign = InnerSide(shape2, i, dx, dy) > 0;

                bool separable = true;

                for (int j = 0; j < shape1.Length; j++)
                {
                    float v = -(shape1[j].X - p.X) * dy + (shape1[j].Y - p.Y) * dx;

                    if (!sign || v > Settings.NumericThreshold)
                    {
                        if (sign || v < -Settings.NumericThreshold)
                        {
                            separable = false;
                            break;
                        }
                    }
                }

                // Separating line found. They are not intersecting.
                if (separable) return false;
            }

            // No separating line found. They are intersecting.
            return true;
        }

        /// <summary>
        /// The cross product that tells on which side of edge i, of direction (dx, dy), the first
        /// later vertex off the edge's line lies; 0 when every vertex is on that line.
        /// </summary>
        private static float InnerSide(PointF[] shape, int i, float dx, float dy)
        {
            PointF p = shape[i];
            float side = 0;
            for (int k = 2; k < shape.Length && side == 0; k++)
            {
                PointF t = shape[(i + k) % shape.Length];
                side = -(t.X - p.X) * dy + (t.Y - p.Y) * dx;
            }
            return side;
        }

        /// <summary>
        /// Do a circle and a polygon intersect?
        /// The vertices should be in CCW sequence. The polygon should be convex.
        /// Boundaries that only touch do not count as intersecting.
        /// </summary>
        public static bool IntersectionCircleConvexPolygon(PointF center1, float radius1, PointF[] shape2)
        {
            bool centerInside = true;
            for (int i = 0; i < shape2.Length; i++)
            {
                PointF p = shape2[i];
                PointF q = shape2[(i + 1) % shape2.Length];
                float dx = q.X - p.X;
                float dy = q.Y - p.Y;

                // A vertex strictly inside the circle means they intersect.
                float ex = center1.X - p.X;
                float ey = center1.Y - p.Y;
                if (ex * ex + ey * ey < radius1 * radius1) return true;
                // The centre is inside while it lies on the inner side of every edge.
                if ((-ex * dy + ey * dx) * InnerSide(shape2, i, dx, dy) <= 0) centerInside = false;

                // Distance between the center of the circle and the line
                float lenl = (float)Math.Sqrt(dx * dx + dy * dy);
                // This is the perpendicular distance from the centre to the infinite line through
                // the edge. A zero-length edge makes lenl zero and gives NaN or infinity.
                float dis = Math.Abs(-(center1.X - p.X) * dy + (center1.Y - p.Y) * dx) / lenl;
                // A distance equal to the radius is tangency, which does not count as
                // intersecting.
                if (dis >= radius1) continue;

                // If the distance is less than the radius of the circle. There is a chord.
                // Is the chord point is between the vertices?
                float lenp = ((center1.X - p.X) * dx + (center1.Y - p.Y) * dy) / lenl;
                float lenq = ((center1.X - q.X) * dx + (center1.Y - q.Y) * dy) / lenl;
                if ((lenp >= -Settings.NumericThreshold && lenq >= -Settings.NumericThreshold) ||
                   (lenp <= Settings.NumericThreshold && lenq <= Settings.NumericThreshold))
                {
                    continue;
                }

                // If the chord point is between the vertices, then the circle intersects the polygon.
                return true;
            }

            // No edge or vertex is within the circle: they intersect only when the circle lies
            // wholly inside the polygon.
            return centerInside;
        }

        #endregion

        #region Intersection of circles

        /// <summary>
        /// Do two circles intersect?
        /// Boundaries that only touch do not count as intersecting.
        /// </summary>
        public static bool IntersectionCircleCircle(PointF center1, float radius1, PointF center2, float radius2)
        {
            // If the two circles do not intersect.
            float dx = center2.X - center1.X;
            float dy = center2.Y - center1.Y;
            // The threshold widens the "apart" case, so circles that touch or nearly touch are
            // reported as not intersecting.
            if (radius1 + radius2 <= Math.Sqrt(dx * dx + dy * dy) + Settings.NumericThreshold)
                return false;

            return true;
        }

        #endregion

    }
}
