using System;
using ProceduralMass.Common;

namespace ProceduralMass.Optimization
{
    /// <summary>
    /// Linear constraint, a QuadraticConstraint without the quadratic term.
    /// Format is: 
    /// Q * x + R = 0 (for equality constraint)
    /// Q * x + R &lt;= 0 (for inequality constraint)
    /// </summary>
    public class LinearConstraint
    {
        /// <summary>
        /// Variables stays null here, so the printed form names the variables x0, x1 and so on.
        /// </summary>
        public LinearConstraint(int n, bool isEquality)
        {
            N = n;
            IsEquality = isEquality;

            Q = new QVector(N);
            R = 0;
        }

        public LinearConstraint(string[] variables, bool isEquality)
        {
            Variables = (string[])variables.Clone();
            IsEquality = isEquality;

            N = Variables.Length;
            Q = new QVector(Variables);
        }

        public string[] Variables { get; protected set; }
        public bool IsEquality { get; set; }
        public int N { get; protected set; }
        public QVector Q { get; protected set; }
        public double R { get; set; }

        public override string ToString()
        {
            return ToQuadratic().ToString();
        }

        /// <summary>
        /// Term i is named variables[indices[i]]. This maps this constraint's local order onto a
        /// larger name list. indices needs at least N entries.
        /// </summary>
        public string ToString(string[] variables, int[] indices)
        {
            return ToQuadratic().ToString(variables, indices);
        }

        /// <summary>
        /// The same constraint with a zero quadratic term, which prints it.
        /// </summary>
        private QuadraticConstraint ToQuadratic()
        {
            QuadraticConstraint qc = Variables == null ? new QuadraticConstraint(N, IsEquality) : new QuadraticConstraint(Variables, IsEquality);
            for (int i = 0; i < N; i++)
                qc.Q[i] = Q[i];
            qc.R = R;
            return qc;
        }

        /// <summary>
        /// values needs at least N entries, in the same order as Q. left receives the evaluated
        /// left side.
        /// </summary>
        public bool Verify(out double left, params double[] values)
        {
            left = 0d;
            for (int i = 0; i < N; i++)
            {
                if (Q[i] != 0d)
                {
                    left += Q[i] * values[i];
                }
            }

            left += R;

            if (IsEquality)
            {
                return Math.Abs(left) < Settings.NumericThreshold;
            }
            else
            {
                return left <= Settings.NumericThreshold;
            }
        }

        public bool Verify(double[] values)
        {
            double left;
            return Verify(out left, values);
        }
    }
}
