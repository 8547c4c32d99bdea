/*
 * Computes the signed area of polygons with the shoelace sum. Rings wound counterclockwise (y up)
 * give positive area, and clockwise rings give negative area.
 */
using System.Drawing;

namespace ProceduralMass.Utility.Geometry
{
    public static class Area
    {
        public static float CalArea(PointF[] verts)
        {
            float area = 0;
            int j = verts.Length - 1;
            for (int i = 0; i < verts.Length; i++)
            {
                // Example, unit square (0,0),(1,0),(1,1),(0,1): only the edge (1,0)->(1,1)
                // contributes, -(1+1)*(0-1) = 2, so the result is 2 / 2 = 1. An empty array skips
                // the loop and returns 0.
                area += -(verts[j].X + verts[i].X) * (verts[j].Y - verts[i].Y);
                j = i; //j is previous vertex to i
            }
            return area / 2;
        }

        /// <summary>
        /// Adds each ring's signed area, so a ring wound opposite to the others subtracts from the
        /// total.
        /// </summary>
        public static float CalArea(PointF[][] verts, bool[] isHoles)
        {
            float area = 0;
            for (int i = 0; i < verts.Length; i++)
                area += CalArea(verts[i]);

            return area;
        }
    }
}
