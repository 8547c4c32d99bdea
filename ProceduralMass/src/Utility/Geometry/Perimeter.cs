using System;
using System.Drawing;

namespace ProceduralMass.Utility.Geometry
{
    /// <summary>
    /// Algorithms to calculate the perimeters of complex shapes.
    /// </summary>
    public static class Perimeter
    {
        /// <summary>
        /// Calculate the perimeter of a given polygon or polyline.
        /// </summary>
        /// <param name="verts">The vertices of input shape.</param>
        /// <param name="isOpen">Whether the shape is open, i.e. the last vertex is not connected to the first.</param>
        /// <returns>The perimeter.</returns>
        public static float CalPerimeter(PointF[] verts, bool isOpen=false)
        {
            float perimeter = 0f;

            // A closed shape adds the last-to-first edge through the modulo, while an open one
            // stops before it. A unit square gives 4 closed and 3 open. An empty array gives 0
            // either way.
            for (int i = 0; i < (isOpen ? verts.Length - 1 : verts.Length); i++)
            {
                int j = (i + 1) % verts.Length;
                float x = verts[i].X - verts[j].X;
                float y = verts[i].Y - verts[j].Y;

                perimeter += (float)Math.Sqrt(x * x + y * y);
            }
            return perimeter;
        }

        /// <summary>
        /// Calculate the perimeter of a given shape, which can have holes. That is, the perimeter is
        /// calculated as the sum of the perimeters of all its closed boundaries, holes included.
        /// </summary>
        /// <param name="verts">The vertices of input shape.</param>
        /// <param name="isHoles">Whether it's a hole.</param>
        /// <returns>The perimeter.</returns>
        public static float CalPerimeter(PointF[][] verts, bool[] isHoles)
        {
            float perimeter = 0;
            for (int i = 0; i < verts.Length; i++)
            {
                // Each loop is summed as a closed polygon.
                perimeter += CalPerimeter(verts[i]);
            }
            return perimeter;
        }
    }
}
