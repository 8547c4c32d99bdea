/*
 * An immutable plan point with float coordinates. Subtracting two points gives a MassVector, and
 * adding a vector to a point gives a point. Adding two points and dividing by a float form
 * midpoints and means, such as (a + b) / 2. IsSame compares points with a tolerance, and the
 * implicit PointF conversions let points be drawn and read back from the canvas.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using ProceduralMass.Common;

namespace ProceduralMass.Mass
{
    /// <summary>
    /// An immutable point of the plan. It converts to and from PointF both ways.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class MassPoint
    {
        public float X { get; private set; }
        public float Y { get; private set; }

        public MassPoint(float x, float y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// Each read builds a new instance, so summing into it with += rebinds the variable to new
        /// points.
        /// </summary>
        public static MassPoint Zero
        {
            get { return new MassPoint(0, 0); }
        }

        /// <summary>
        /// Two points are the same when both coordinates differ by less than the numeric threshold.
        /// </summary>
        public static bool IsSame(MassPoint a, MassPoint b)
        {
            // The test is strict, so a coordinate difference exactly equal to the threshold counts
            // as different.
            return Math.Abs(a.X - b.X) < Settings.NumericThreshold && Math.Abs(a.Y - b.Y) < Settings.NumericThreshold;
        }

        public static MassVector operator -(MassPoint a, MassPoint b)
        {
            return new MassVector(a.X - b.X, a.Y - b.Y);
        }

        public static MassPoint operator +(MassPoint p, MassVector v)
        {
            return new MassPoint(p.X + v.X, p.Y + v.Y);
        }

        /// <summary>
        /// Midpoint example: (0, 0) + (4, 2) = (4, 2), and dividing by 2 gives (2, 1).
        /// </summary>
        public static MassPoint operator +(MassPoint a, MassPoint b)
        {
            return new MassPoint(a.X + b.X, a.Y + b.Y);
        }

        public static MassPoint operator *(MassPoint p, float f)
        {
            return new MassPoint(p.X * f, p.Y * f);
        }

        /// <summary>
        /// Dividing by zero raises no exception; float division yields infinity or NaN.
        /// </summary>
        public static MassPoint operator /(MassPoint p, float f)
        {
            return new MassPoint(p.X / f, p.Y / f);
        }

        public static implicit operator PointF(MassPoint p)
        {
            return new PointF(p.X, p.Y);
        }

        public static implicit operator MassPoint(PointF p)
        {
            return new MassPoint(p.X, p.Y);
        }

        public override string ToString()
        {
            return string.Format("{0}, {1}", X, Y);
        }
    }
}
