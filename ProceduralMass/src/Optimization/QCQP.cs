/*
 * Models a quadratically constrained quadratic program and hands it to a compiled MATLAB solver.
 * Each constraint is stored with an index array mapping its local variables into the objective's
 * variable vector, and linear constraints are stored as quadratic ones. AnayliseConstraints must
 * run after the last AddConstraint and before Solve, because Solve builds its inputs only from the
 * four index lists it fills; constraints added later are not sent. Solve returns the point and
 * records the solver's exit flag, and TestSatisfy checks a point against every stored constraint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MathWorks.MATLAB.NET.Arrays;

namespace ProceduralMass.Optimization
{
    /// <summary>
    /// A quadratically constrained quadratic programming problem
    /// </summary>
    public class QCQP
    {
        /// <summary>
        /// Positions in Constraints for quadratic inequalities, quadratic equalities, linear
        /// inequalities and linear equalities; rebuilt by AnayliseConstraints and read by Solve.
        /// </summary>
        public List<int> QCIIndices = new List<int>();
        public List<int> QCEIndices = new List<int>();
        public List<int> LCIIndices = new List<int>();
        public List<int> LCEIndices = new List<int>();

        public QCQP(QuadraticObjective objective)
        {
            Objective = objective;
            Constraints = new List<QuadraticConstraint>();
            VariableIndices = new List<int[]>();
        }
        /// <summary>
        /// The object function
        /// </summary>
        public QuadraticObjective Objective { get; protected set; }
        public List<QuadraticConstraint> Constraints { get; protected set; }
        public List<int[]> VariableIndices { get; protected set; }
        public int Flag { get; protected set; }

        /// <summary>
        /// The map needs one entry per constraint variable or ArgumentException is thrown; it is
        /// cloned so later changes by the caller do not alter it. Example: N 2 with map {3, 7} ties
        /// local variable 0 to x3 and 1 to x7.
        /// </summary>
        public void AddConstraint(QuadraticConstraint constraint, int[] variableIndices)
        {
            if (variableIndices.Length != constraint.N)
                throw new ArgumentException();

            Constraints.Add(constraint);
            VariableIndices.Add((int[])variableIndices.Clone());
        }
        public void AddConstraint(LinearConstraint constraint, int[] variableIndices)
        {
            if (variableIndices.Length != constraint.N)
                throw new ArgumentException();

            // Copies only the linear coefficients Q and the constant R into a quadratic constraint
            // of the same size and kind; P is left as the QuadraticConstraint constructor sets it.
            QuadraticConstraint con = new QuadraticConstraint(constraint.N, constraint.IsEquality);
            for (int i = 0; i < constraint.N; i++)
                con.Q[i] = constraint.Q[i];
            con.R = constraint.R;

            Constraints.Add(con);
            VariableIndices.Add((int[])variableIndices.Clone());
        }
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Minimize: ");
            sb.Append(Objective.ToString());

            sb.Append("\nSubject to:");
            // Falls back to names x0 to xN-1 when the objective has none; each constraint is
            // printed through its own map so names refer to the global variables.
            string[] vars = Objective.Variables;
            if (vars == null)
            {
                vars = new string[Objective.N];
                for (int i = 0; i < vars.Length; i++)
                    vars[i] = "x" + i;
            }
            for (int i = 0; i < Constraints.Count; i++)
            {
                sb.Append("\n\t");
                sb.Append(Constraints[i].ToString(vars, VariableIndices[i]));
            }
            return sb.ToString();
        }
        public void AnayliseConstraints()
        {
            // Cleared first so repeated calls do not duplicate entries. Each constraint lands in
            // exactly one list: constraints [linear equality, quadratic inequality, linear
            // inequality] give LCE {0}, QCI {1}, LCI {2}.
            QCIIndices.Clear();
            QCEIndices.Clear();
            LCIIndices.Clear();
            LCEIndices.Clear();

            // separate constraints
            for (int i = 0; i < Constraints.Count; i++)
            {
                if (Constraints[i].IsLinear)
                {
                    if (Constraints[i].IsEquality)
                        LCEIndices.Add(i);
                    else
                        LCIIndices.Add(i);
                }
                else
                {
                    if (Constraints[i].IsEquality)
                        QCEIndices.Add(i);
                    else
                        QCIIndices.Add(i);
                }
            }
        }
        public double[] Solve(double[] x0)
        {
            // x0 must have one entry per objective variable.
            if (x0.Length != Objective.N)
                throw new ArgumentException();

            // arrange all the data into different cell arrays for different constraints

            // call the matlab quadratic programming solver
            ProceduralMass.Matlab.Solver solver = new ProceduralMass.Matlab.Solver();
            MWNumericArray num0 = new MWNumericArray(x0, true, true);
            MWNumericArray objP = new MWNumericArray(Objective.P.Values, true, true);
            MWNumericArray objQ = new MWNumericArray(Objective.Q.Values, true, true);

            // quadratic inequality and equality constraints
            MWCellArray cellQCIP = new MWCellArray(1, QCIIndices.Count);
            MWCellArray cellQCIQ = new MWCellArray(1, QCIIndices.Count);
            MWCellArray cellQCIR = new MWCellArray(1, QCIIndices.Count);
            MWCellArray cellQCII = new MWCellArray(1, QCIIndices.Count);
            // Each group is sent as parallel 1-by-count cell rows, one cell per constraint at
            // 1-based position i + 1; a group with no constraints is sent as an empty row.
            for (int i = 0; i < QCIIndices.Count; i++)
            {
                cellQCIP[i + 1] = new MWNumericArray(Constraints[QCIIndices[i]].P.Values, true, true);
                cellQCIQ[i + 1] = new MWNumericArray(Constraints[QCIIndices[i]].Q.Values, true, true);
                cellQCIR[i + 1] = new MWNumericArray((double)Constraints[QCIIndices[i]].R);
                int[] id = new int[VariableIndices[QCIIndices[i]].Length];
                for (int j = 0; j < id.Length; j++)
                    id[j] = VariableIndices[QCIIndices[i]][j] + 1;
                cellQCII[i + 1] = new MWNumericArray(id, false, true); // transform to 1 based index
            }
            MWCellArray cellQCEP = new MWCellArray(1, QCEIndices.Count);
            MWCellArray cellQCEQ = new MWCellArray(1, QCEIndices.Count);
            MWCellArray cellQCER = new MWCellArray(1, QCEIndices.Count);
            MWCellArray cellQCEI = new MWCellArray(1, QCEIndices.Count);
            for (int i = 0; i < QCEIndices.Count; i++)
            {
                cellQCEP[i + 1] = new MWNumericArray(Constraints[QCEIndices[i]].P.Values, true, true);
                cellQCEQ[i + 1] = new MWNumericArray(Constraints[QCEIndices[i]].Q.Values, true, true);
                cellQCER[i + 1] = new MWNumericArray((double)Constraints[QCEIndices[i]].R);
                int[] id = new int[VariableIndices[QCEIndices[i]].Length];
                for (int j = 0; j < id.Length; j++)
                    id[j] = VariableIndices[QCEIndices[i]][j] + 1;
                cellQCEI[i + 1] = new MWNumericArray(id, false, true);
            }
            // linear inequality
            MWCellArray cellLCIQ = new MWCellArray(1, LCIIndices.Count);
            MWCellArray cellLCIR = new MWCellArray(1, LCIIndices.Count);
            MWCellArray cellLCII = new MWCellArray(1, LCIIndices.Count);
            // Linear groups send only Q and R, with no P matrix.
            for (int i = 0; i < LCIIndices.Count; i++)
            {
                cellLCIQ[i + 1] = new MWNumericArray(Constraints[LCIIndices[i]].Q.Values, true, true);
                cellLCIR[i + 1] = new MWNumericArray((double)Constraints[LCIIndices[i]].R);
                int[] id = new int[VariableIndices[LCIIndices[i]].Length];
                for (int j = 0; j < id.Length; j++)
                    id[j] = VariableIndices[LCIIndices[i]][j] + 1;
                cellLCII[i + 1] = new MWNumericArray(id, false, true);
            }
            // linear equality
            MWCellArray cellLCEQ = new MWCellArray(1, LCEIndices.Count);
            MWCellArray cellLCER = new MWCellArray(1, LCEIndices.Count);
            MWCellArray cellLCEI = new MWCellArray(1, LCEIndices.Count);
            for (int i = 0; i < LCEIndices.Count; i++)
            {
                cellLCEQ[i + 1] = new MWNumericArray(Constraints[LCEIndices[i]].Q.Values, true, true);
                cellLCER[i + 1] = new MWNumericArray((double)Constraints[LCEIndices[i]].R);
                int[] id = new int[VariableIndices[LCEIndices[i]].Length];
                for (int j = 0; j < id.Length; j++)
                    id[j] = VariableIndices[LCEIndices[i]][j] + 1;
                cellLCEI[i + 1] = new MWNumericArray(id, false, true);
            }

            // invoke matlab function
            MWArray[] ret = solver.SolveQCQP(3, num0, objP, objQ,
                cellQCIP, cellQCIQ, cellQCIR, cellQCII, 
                cellQCEP, cellQCEQ, cellQCER, cellQCEI,
                cellLCIQ, cellLCIR, cellLCII,
                cellLCEQ, cellLCER, cellLCEI);

            // The first output is read by linear 1-based index as the answer; the third becomes
            // Flag, and the second is not read. Flag keeps its previous value, 0 at start, until
            // Solve runs.
            double[] answer = new double[Objective.N];
            for (int i = 0; i < answer.Length; i++)
                answer[i] = ((MWNumericArray)ret[0][i + 1]).ToScalarDouble();
            Flag = ((MWNumericArray)ret[2]).ToScalarInteger();

            return answer;
        }
        /// <summary>
        /// Returns false at the first constraint that fails Verify, true otherwise, including when
        /// there are no constraints. Each constraint's values are gathered through its map, so map
        /// {3, 7} tests {x[3], x[7]}.
        /// </summary>
        public bool TestSatisfy(double[] x)
        {
            for (int i = 0; i < Constraints.Count; i++)
            {
                // extract variables
                double[] var = new double[Constraints[i].N];
                for (int j = 0; j < var.Length; j++)
                {
                    int id = VariableIndices[i][j];
                    var[j] = x[id];
                }
                // test
                Common.Settings.NumericThreshold *= 10;
                if (!Constraints[i].Verify(var))
                {
                    Common.Settings.NumericThreshold /= 10;
                    return false;
                }
                Common.Settings.NumericThreshold /= 10;
            }
            return true;
        }
    }
}
