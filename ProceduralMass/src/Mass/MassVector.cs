/*
 * A mutable plan vector with float components. Multiplying two vectors gives their dot product,
 * while multiplying or dividing by a float scales the vector. Length and Direction give its size
 * and angle. Implicit PointF conversions in both directions let it pass to drawing code.
 */
using System;
using System.ComponentModel;
using System.Drawing;

namespace ProceduralMass.Mass
{
    /// <summary>
    /// A vector of the plan. It converts to and from PointF both ways.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class MassVector
    {
        /// <summary>
        /// Unlike MassPoint, X and Y have public setters, so a vector can be changed after it is
        /// built.
        /// </summary>
        public float X { get; set; }
        public float Y { get; set; }

        public MassVector()
        {
        }

        public MassVector(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float Length
        {
            get { return (float)Math.Sqrt(X * X + Y * Y); }
        }

        /// <summary>
        /// Angle to the X axis in radians, in (-PI, PI].
        /// </summary>
        public float Direction
        {
            // Example: (0, 1) gives PI / 2 and (-1, 0) gives PI. The zero vector gives 0.
            get { return (float)Math.Atan2(Y, X); }
        }

        /// <summary>
        /// Dot product.
        /// </summary>
        public static float operator *(MassVector a, MassVector b)
        {
            // Example: (1, 2) * (3, 4) = 3 + 8 = 11. A result of 0 means the vectors are
            // orthogonal.
            return a.X * b.X + a.Y * b.Y;
        }

        public static MassVector operator *(MassVector v, float f)
        {
            return new MassVector(v.X * f, v.Y * f);
        }

        public static MassVector operator /(MassVector v, float f)
        {
            // Dividing by zero raises no exception; float division yields infinity or NaN.
            return new MassVector(v.X / f, v.Y / f);
        }

        public static MassVector operator +(MassVector a, MassVector b)
        {
            return new MassVector(a.X + b.X, a.Y + b.Y);
        }

        public static MassVector operator -(MassVector a, MassVector b)
        {
            return new MassVector(a.X - b.X, a.Y - b.Y);
        }

        public static implicit operator PointF(MassVector v)
        {
            return new PointF(v.X, v.Y);
        }

        public static implicit operator MassVector(PointF p)
        {
            return new MassVector(p.X, p.Y);
        }

        public override string ToString()
        {
            return string.Format("{0}, {1}", X, Y);
        }
    }
}
