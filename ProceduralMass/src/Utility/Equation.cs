/*
 * Solves a*x^2+b*x+c=0 by the quadratic formula, plus-root first; a negative discriminant gives
 * NaN roots.
 */
using System;
using ILNumerics;

namespace ProceduralMass.Utility
{
    public static class Equation
    {
        public static Tuple<double, double> SolveQuadratic(double a, double b, double c)
        {
            double tmp = Math.Sqrt(b * b - 4 * a * c);
            return new Tuple<double, double>((-b + tmp) / 2 / a, (-b - tmp) / 2 / a);
        }
    }
}
