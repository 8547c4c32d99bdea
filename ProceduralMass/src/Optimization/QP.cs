/*
 * Describes a quadratic program and hands it to a MATLAB solver. QuadraticObjective holds a
 * symmetric matrix P and a vector Q over N variables, optionally named, and prints itself as a
 * polynomial. QP pairs an objective with linear constraints, each covering only the objective
 * variables whose indices are stored alongside it in VariableIndices. AnayliseConstraints must run
 * after the last AddConstraint and before Solve, since Solve reads only the inequality and
 * equality index lists that it fills. Solve converts everything to MATLAB arrays with 1-based
 * indices, returns the new point and records the solver's exit flag, while TestSatisfy checks a
 * point against every constraint with a loosened tolerance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MathWorks.MATLAB.NET.Arrays;
using ProceduralMass.Matlab;

namespace ProceduralMass.Optimization
{
    /// <summary>
    /// A quadratic objective function.
    /// </summary>
    public class QuadraticObjective
    {
        #region [PROCEDURAL] Properties

        /// <summary>
        /// With this constructor Variables stays null, so ToString prints the variables as x0, x1,
        /// and so on.
        /// </summary>
        public QuadraticObjective(int n)
        {
            N = n;
            P = new PSymmMatrix(N);
            Q = new QVector(N);
        }

        public QuadraticObjective(string[] variables)
        {
            // Copies the array so that later changes to the caller's names do not alter this
            // objective.
            Variables = (string[])variables.Clone();
            N = Variables.Length;
            P = new PSymmMatrix(Variables);
            Q = new QVector(Variables);
        }

        public string[] Variables { get; protected set; }

        public int N { get; protected set; }

        public PSymmMatrix P { get; protected set; }
        public QVector Q { get; protected set; }

        #endregion

        #region [PROCEDURAL] ToString

        public override string ToString()
        {
            var builder = new StringBuilder();
            for (int i = 0; i < N; i++)
            {
                // Walks only the upper triangle (j ≥ i) of the symmetric P, so each off-diagonal
                // pair is printed once with coefficient P[i,j].
                for (int j = i; j < N; j++)
                {
                    if (P[i, j] != 0)
                    {
                        if (P[i, j] > 0) builder.Append('+');

                        // Diagonal entries are halved for printing, so P[0,0] = 4 prints as
                        // 2*x0*x0, while 2 and -2 print with no number, as +x0*x0 and -x0*x0.
                        if (i == j)
                        {
                            if (P[i, j] == -2) builder.Append('-');
                            else if (P[i, j] != 2) { builder.Append(P[i, j] / 2); builder.Append('*'); }
                        }
                        else
                        {
                            if (P[i, j] == -1) builder.Append('-');
                            else if (P[i, j] != 1) { builder.Append(P[i, j]); builder.Append('*'); }
                        }

                        if (Variables != null)
                        {
                            builder.Append(string.Format("{0}*{1}", Variables[i], Variables[j]));
                        }
                        else
                        {
                            builder.Append(string.Format("x{0}*x{1}", i, j));
                        }

                    }
                }
            }

            for (int i = 0; i < N; i++)
            {
                if (Q[i] != 0)
                {
                    if (Q[i] > 0) builder.Append('+');
                    // Negative values other than -1 carry their own minus sign, so Q[1] = -3
                    // prints as -3*x1 while -1 prints as -x1.
                    if (Q[i] == -1) builder.Append("-");
                    else if (Q[i] != 1) { builder.Append(Q[i]); builder.Append('*'); }
                    if (Variables != null)
                    {
                        builder.Append(Variables[i]);
                    }
                    else
                    {
                        builder.Append(string.Format("x{0}", i));
                    }
                }
            }

            // An all-zero objective prints as 0. Otherwise, a leading + left by the first positive
            // term is dropped below.
            if (builder.Length == 0) builder.Append("0");

            string str = builder.ToString();
            if (str.Length > 0 && str[0] == '+')
            {
                return str.Substring(1);
            }

            return str;
        }

        #endregion
    }

    public class QP
    {
        public QP(QuadraticObjective objective)
        {
            Objective = objective;
            Constraints = new List<LinearConstraint>();
            VariableIndices = new List<int[]>();
        }

        public QuadraticObjective Objective { get; protected set; }
        public List<LinearConstraint> Constraints { get; protected set; }
        public List<int[]> VariableIndices { get; protected set; }
        /// <summary>
        /// Positions in Constraints of the inequality and equality constraints. AnayliseConstraints
        /// fills them and Solve reads them.
        /// </summary>
        public List<int> IIndices = new List<int>();
        public List<int> EIndices = new List<int>();

        /// <summary>
        /// variableIndices maps each of the constraint's N local variables to an objective index.
        /// For example, passing 3 and 7 makes local variable 0 stand for objective variable 3.
        /// </summary>
        public void AddConstraint(LinearConstraint constraint, params int[] variableIndices)
        {
            if (variableIndices.Length != constraint.N) throw new ArgumentException();

            Constraints.Add(constraint);
            VariableIndices.Add((int[])variableIndices.Clone());
        }

        #region [PROCEDURAL] ToString

        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Append("Minimize: ");
            builder.Append(Objective.ToString());
            builder.Append("\nSubject to:");

            // Constraints print with the objective's names, or with x0 to x(N-1) when none were
            // given.
            string[] V = Objective.Variables;
            if (V == null)
            {
                V = new string[Objective.N];
                for (int i = 0; i < V.Length; i++)
                {
                    V[i] = string.Format("x{0}", i);
                }
            }

            for (int i = 0; i < Constraints.Count; i++)
            {
                builder.Append("\n\t");
                builder.Append(Constraints[i].ToString(V, VariableIndices[i]));
            }

            return builder.ToString();
        }

        #endregion

        #region [PROCEDURAL] Solve

        public void AnayliseConstraints()
        {
            // Clearing first means a rerun after more constraints are added does not count any
            // constraint twice.
            IIndices.Clear(); EIndices.Clear();
            for (int i = 0; i < Constraints.Count; i++)
            {
                if (Constraints[i].IsEquality) EIndices.Add(i);
                else IIndices.Add(i);
            }
        }

        public double[] Solve(double[] x0)
        {
            if (x0.Length != Objective.N) throw new ArgumentException();

            var solver = new Solver();

            var MX0 = new MWNumericArray(x0, true, true);
            var MP = new MWNumericArray(Objective.P.Values, true, true);
            var MQ = new MWNumericArray(Objective.Q.Values, true, true);

            // Each inequality constraint gets one cell holding its Q values, its R and its
            // variable indices. MWCellArray indexing is 1-based, hence i + 1.
            var MXl = new MWCellArray(1, IIndices.Count);
            var MXr = new MWCellArray(1, IIndices.Count);
            var MIdx = new MWCellArray(1, IIndices.Count);

            for (int i = 0; i < IIndices.Count; i++)
            {
                MXl[i + 1] = new MWNumericArray(Constraints[IIndices[i]].Q.Values, true, true);
                MXr[i + 1] = new MWNumericArray(Constraints[IIndices[i]].R);

                var I = new int[VariableIndices[IIndices[i]].Length];
                // Shifts to MATLAB's 1-based indexing, so objective variable 0 is sent as 1.
                for (int j = 0; j < I.Length; j++) I[j] = VariableIndices[IIndices[i]][j] + 1;
                MIdx[i + 1] = new MWNumericArray(I, false, true);
            }

            var MeXl = new MWCellArray(1, EIndices.Count);
            var MeXr = new MWCellArray(1, EIndices.Count);
            var MeIdx = new MWCellArray(1, EIndices.Count);

            for (int i = 0; i < EIndices.Count; i++)
            {
                MeXl[i + 1] = new MWNumericArray(Constraints[EIndices[i]].Q.Values, true, true);
                MeXr[i + 1] = new MWNumericArray(Constraints[EIndices[i]].R);

                var I = new int[VariableIndices[EIndices[i]].Length];
                for (int j = 0; j < I.Length; j++) I[j] = VariableIndices[EIndices[i]][j] + 1;
                MeIdx[i + 1] = new MWNumericArray(I, false, true);
            }

            // Requests three outputs: the first is read back one element per variable and the
            // third as the exit flag. The second is not used.
            var ret = solver.SolveQP(3, MX0, MP, MQ, MXl, MXr, MIdx, MeXl, MeXr, MeIdx);

            var newX = new double[Objective.N];
            for (int i = 0; i < newX.Length; i++)
            {
                newX[i] = ((MWNumericArray)ret[0][i + 1]).ToScalarDouble();
            }

            // Flag keeps the value from the most recent Solve call.
            Flag = ((MWNumericArray)ret[2]).ToScalarInteger();

            return newX;
        }

        public int Flag { get; protected set; }

        public bool TestSatisfy(double[] x)
        {
            for (int i = 0; i < Constraints.Count; i++)
            {
                var consX = new double[Constraints[i].N];
                for (int j = 0; j < consX.Length; j++)
                {
                    // Gathers the constraint's own variables from the full point, in the order
                    // given to AddConstraint.
                    var I = VariableIndices[i][j];
                    consX[j] = x[I];
                }

                // The shared tolerance is widened fourfold only around Verify and restored on both
                // exits, so a threshold of 0.001 becomes 0.004 during the check. Other code
                // reading Settings.NumericThreshold meanwhile sees the wider value.
                Common.Settings.NumericThreshold *= 4;
                if (!Constraints[i].Verify(consX))
                {
                    Common.Settings.NumericThreshold /= 4;

                    return false;
                }
                Common.Settings.NumericThreshold /= 4;
            }

            return true;
        }

        #endregion
    }
}
