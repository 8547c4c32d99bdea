/*
 * Snaps values near 0, 1 or -1 to those exact numbers and tests whether the angle at a vertex is
 * obtuse, both using tolerances from Settings.
 */
using System;
using ProceduralMass.Common;
using System.Drawing;

namespace ProceduralMass.Utility.Geometry
{
    static class Angle
    {
        /// <summary>
        /// Values within NumericAngleThreshold of 0, 1 or -1 become that number, e.g. with a
        /// threshold of 1e-6, 0.9999999 returns exactly 1; anything else passes through.
        /// </summary>
        public static double Round(double value)
        {
            if (Math.Abs(value) < Settings.NumericAngleThreshold)
            {
                return 0;
            }
            else if (Math.Abs(value - 1) < Settings.NumericAngleThreshold)
            {
                return 1;
            }
            else if (Math.Abs(value + 1) < Settings.NumericAngleThreshold)
            {
                return -1;
            }
            return value;
        }

        /// <summary>
        /// Float counterpart with the same three snap targets.
        /// </summary>
        public static float Round(float value)
        {
            if (Math.Abs(value) < Settings.NumericAngleThreshold)
            {
                return 0;
            }
            else if (Math.Abs(value - 1) < Settings.NumericAngleThreshold)
            {
                return 1;
            }
            else if (Math.Abs(value + 1) < Settings.NumericAngleThreshold)
            {
                return -1;
            }
            return value;
        }

        /// <summary>
        /// Dot product of pt1−pt2 and pt3−pt2; below the threshold means the angle at pt2 is 90
        /// degrees or more within tolerance, e.g. pt1 (1,0), pt2 (0,0), pt3 (-1,1) gives -1, so
        /// true.
        /// </summary>
        public static bool Obtuse(PointF pt1, PointF pt2, PointF pt3)
        {
            float v = (pt1.X - pt2.X)*(pt3.X - pt2.X) + (pt1.Y - pt2.Y)*(pt3.Y - pt2.Y);
            return (v < Settings.NumericThreshold);
        }
    }
}
