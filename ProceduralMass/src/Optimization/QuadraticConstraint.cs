/*
 * Holds one quadratic constraint over N variables, stored as a symmetric P, a vector Q and a
 * constant R, and can print it or test a point against it. Both ToString overloads and Verify walk
 * only the upper triangle of P. Diagonal entries are halved and off-diagonal entries taken whole,
 * because 1/2 x'Px merges P[i,j] and P[j,i] into one cross term. Names come from Variables, from
 * an index map into a caller's list, or default to x0, x1 and so on.
 */
using System;
using System.Linq;
using System.Text;
using ProceduralMass.Common;

namespace ProceduralMass.Optimization
{
    /// <summary>
    /// Quadratic constraint.
    /// Format is: 
    /// 1/2 * x' * P * x + Q * x + R = 0 (for equality constraint)
    /// 1/2 * x' * P * x + Q * x + R &lt;= 0 (for inequality constraint)
    /// </summary>
    public class QuadraticConstraint
    {
        /// <summary>
        /// Leaves Variables null, so ToString falls back to x0, x1 and so on; R starts at 0.
        /// </summary>
        public QuadraticConstraint(int n, bool isEquality)
        {
            N = n;
            IsEquality = isEquality;

            P = new PSymmMatrix(N);
            Q = new QVector(N);
            R = 0;
        }

        /// <summary>
        /// Copies the name array so that later changes to the caller's array do not rename terms; N
        /// is its length.
        /// </summary>
        public QuadraticConstraint(string[] variables, bool isEquality)
        {
            Variables = (string[])variables.Clone();
            IsEquality = isEquality;

            N = Variables.Length;
            P = new PSymmMatrix(Variables);
            Q = new QVector(Variables);
        }

        public string[] Variables { get; protected set; }
        public bool IsEquality { get; set; }
        public int N { get; protected set; }
        public PSymmMatrix P { get; protected set; }
        public QVector Q { get; protected set; }
        public double R { get; set; }

        /// <summary>
        /// Builds quadratic terms, then linear terms, then R, each with an explicit '+' when
        /// positive, so a leading '+' can be stripped at the end. For example, P[0,0] = 2, Q[1] =
        /// -3 and R = 4 give x0*x0-3*x1+4=0 for an equality.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < N; i++)
            {
                for (int j = i; j < N; j++)
                {
                    if (P[i, j] != 0d)
                    {
                        if (P[i, j] > 0d)
                        {
                            sb.Append('+');
                        }

                        // The diagonal coefficient is P[i,i] / 2, so 2 prints no number and -2
                        // prints only '-'; P[0,0] = 6 prints 3*x0*x0. Negative values carry their
                        // own '-'.
                        if (i == j)
                        {
                            if (P[i, j] == -2d)
                            {
                                sb.Append('-');
                            }
                            else if (P[i, j] != 2d)
                            {
                                sb.Append(P[i, j] / 2);
                                sb.Append('*');
                            }
                        }
                        else
                        {
                            // The off-diagonal coefficient is P[i,j] itself, since the mirrored
                            // P[j,i] adds the same amount; 1 and -1 print as a bare product or as
                            // '-' before it.
                            if (P[i, j] == -1d)
                            {
                                sb.Append('-');
                            }
                            else if (P[i, j] != 1d)
                            {
                                sb.Append(P[i, j]);
                                sb.Append('*');
                            }
                        }

                        if (Variables != null)
                        {
                            sb.Append(string.Format("{0}*{1}", 
                                Variables[i], Variables[j]));
                        }
                        else
                        {
                            sb.Append(string.Format("x{0}*x{1}", i, j));
                        }
                    }
                }
            }

            for (int i = 0; i < N; i++)
            {
                if (Q[i] != 0d)
                {
                    if (Q[i] > 0d)
                    {
                        sb.Append('+');
                    }

                    // A coefficient of 1 prints just the name, -1 prints '-name', and any other
                    // value prints value*name.
                    if (Q[i] == -1d)
                    {
                        sb.Append("-");
                    }
                    else if (Q[i] != 1d)
                    {
                        sb.Append(Q[i]);
                        sb.Append('*');
                    }

                    if (Variables != null)
                    {
                        sb.Append(Variables[i]);
                    }
                    else
                    {
                        sb.Append(string.Format("x{0}", i));
                    }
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

            // If every coefficient is zero nothing has been appended, so the left side reads 0.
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
            // Strips the '+' from a positive first term; a negative first term keeps its '-'.
            if (result[0] == '+')
            {
                return result.Substring(1);
            }

            return result;
        }

        /// <summary>
        /// Produces the same text as ToString(), but term i is named variables[indices[i]], so a
        /// constraint over a subset can use names from a larger list. indices needs at least N
        /// entries.
        /// </summary>
        public string ToString(string[] variables, int[] indices)
        {
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < N; i++)
            {
                for (int j = i; j < N; j++)
                {
                    if (P[i, j] != 0d)
                    {
                        if (P[i, j] > 0d)
                        {
                            sb.Append('+');
                        }

                        if (i == j)
                        {
                            if (P[i, j] == -2d)
                            {
                                sb.Append('-');
                            }
                            else if (P[i, j] != 2d)
                            {
                                sb.Append(P[i, j] / 2);
                                sb.Append('*');
                            }
                        }
                        else
                        {
                            if (P[i, j] == -1d)
                            {
                                sb.Append('-');
                            }
                            else if (P[i, j] != 1d)
                            {
                                sb.Append(P[i, j]);
                                sb.Append('*');
                            }
                        }

                        sb.Append(string.Format("{0}*{1}",
                            variables[indices[i]], variables[indices[j]]));
                    }
                }
            }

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
        /// Computes the left side at values, which needs at least N entries, and returns it through
        /// left. For example, P[0,0] = 2, Q[0] = -4 and R = 4 at x0 = 2 give 4 - 8 + 4 = 0, which
        /// satisfies an equality.
        /// </summary>
        public bool Verify(out double left, params double[] values)
        {
            left = 0d;
            for (int i = 0; i < N; i++)
            {
                for (int j = i; j < N; j++)
                {
                    if (P[i, j] != 0d)
                    {
                        if (i == j)
                        {
                            left += P[i, j] / 2d * values[i] * values[j];
                        }
                        else
                        {
                            left += P[i, j] * values[i] * values[j];
                        }
                    }
                }
            }

            for (int i = 0; i < N; i++)
            {
                if (Q[i] != 0d)
                {
                    left += Q[i] * values[i];
                }
            }

            left += R;

            // Equality holds when |left| is below the threshold; an inequality lets left exceed 0
            // by up to the threshold.
            if (IsEquality)
            {
                return Math.Abs(left) < Settings.NumericThreshold;
            }
            else
            {
                return left <= Settings.NumericThreshold;
            }
        }

        /// <summary>
        /// Convenience form that discards the left-side value.
        /// </summary>
        public bool Verify(double[] values)
        {
            double left;
            return Verify(out left, values);
        }

        /// <summary>
        /// Check if it is a Linear constraint with P as zero matrix.
        /// </summary>
        public bool IsLinear
        {
            get
            {
                // Reads only the upper triangle, the same entries the other methods use; with N =
                // 0 it returns true.
                for (int i = 0; i < N; i++)
                {
                    for (int j = i; j < N; j++)
                    {
                        if (P[i, j] != 0d)
                        {
                            return false;
                        }
                    }
                }

                return true;
            }
        }
    }
}
