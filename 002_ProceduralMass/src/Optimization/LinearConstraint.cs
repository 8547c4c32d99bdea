using System;
using System.Linq;
using System.Text;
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
            string[] variables = Variables ?? Enumerable.Range(0, N).Select(i => string.Format("x{0}", i)).ToArray();
            return ToString(variables, Enumerable.Range(0, N).ToArray());
        }

        /// <summary>
        /// Term i is named variables[indices[i]]. This maps this constraint's local order onto a
        /// larger name list. indices needs at least N entries.
        /// </summary>
        public string ToString(string[] variables, int[] indices)
        {
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < N; i++)
            {
                if (Q[i] != 0d)
                {
                    if (Q[i] > 0d)
                    {
                        sb.Append('+');
                    }

                    if (Q[i] == -1d)
                    {
                        sb.Append("-");
                    }
                    else if (Q[i] != 1d)
                    {
                        sb.Append(Q[i]);
                        sb.Append('*');
                    }

                    sb.Append(variables[indices[i]]);
                }
            }

            if (R != 0d)
            {
                if (R > 0d)
                {
                    sb.Append('+');
                }

                sb.Append(R);
            }

            if (sb.Length == 0)
            {
                sb.Append("0");
            }

            if (IsEquality)
            {
                sb.Append("=0");
            }
            else
            {
                sb.Append("<=0");
            }

            string result = sb.ToString();
            if (result[0] == '+')
            {
                return result.Substring(1);
            }

            return result;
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
