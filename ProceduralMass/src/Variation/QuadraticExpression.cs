/*
 * Builds and combines quadratic functions of a building's variables, each stored as a
 * QuadraticConstraint paired with the global variable index behind every local slot. Binary
 * operators merge both index lists into one ascending list, rebuild the coefficients on that
 * shared layout and return a new expression without changing the operands. Unary and scalar
 * operators keep the layout as it is. Only the upper triangle of P (j ≥ i) is written, and the
 * product rule reads the function as ½·xᵀPx + Q·x + R.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ProceduralMass.Mass;
using ProceduralMass.Optimization;

namespace ProceduralMass.Variation
{
    // An expression that represent a quadratic function, with a list of indices of variables.
    // Basically it's a Expression, but with indices to variables present too
    public class QuadraticExpression
    {
        public MassBuilding Building { get; set; }
        public QuadraticConstraint Expression { get; set; }
        /// <summary>
        /// Slot i of P and Q belongs to global variable VariableIndices[i]. The binary operators
        /// find a variable's slot here with Array.IndexOf, which returns -1 when the variable is
        /// absent.
        /// </summary>
        public int[] VariableIndices { get; set; }
        public LinearConstraint[] Gradient { get; protected set; }

        /// <summary>
        /// Makes a function of N slots; every index starts at 0 and must be filled in before the
        /// expression is combined.
        /// </summary>
        public QuadraticExpression(int N)
        {
            Expression = new QuadraticConstraint(N, true);
            VariableIndices = new int[N];
        }

        public static QuadraticExpression operator +(QuadraticExpression qe1, QuadraticExpression qe2)
        {
            // The sorted union of both index lists becomes the result's layout. For example, {2,5}
            // plus {5,7} gives {2,5,7}, and slot 1 (variable 5) maps to slot 1 of qe1 and slot 0
            // of qe2.
            List<int> VariableIndices = new List<int>(qe1.VariableIndices);
            foreach (int v in qe2.VariableIndices)
                if (!VariableIndices.Contains(v))
                    VariableIndices.Add(v);
            VariableIndices.Sort();

            QuadraticExpression qe = new QuadraticExpression(VariableIndices.Count);
            for (int i = 0; i < qe.VariableIndices.Length; i++)
                qe.VariableIndices[i] = VariableIndices[i];

            for (int i = 0; i < qe.Expression.P.N; i++)
            {
                int i1 = Array.IndexOf(qe1.VariableIndices, VariableIndices[i]);
                int i2 = Array.IndexOf(qe2.VariableIndices, VariableIndices[i]);
                // Only j ≥ i is visited. When the operands' indices are ascending, the mapped
                // slots keep i1 ≤ j1 and i2 ≤ j2, so both reads stay in the upper triangle.
                for (int j = i; j < qe.Expression.P.N; j++)
                {
                    int j1 = Array.IndexOf(qe1.VariableIndices, VariableIndices[j]);
                    int j2 = Array.IndexOf(qe2.VariableIndices, VariableIndices[j]);
                    if (i1 != -1 && j1 != -1)
                        qe.Expression.P[i, j] = qe1.Expression.P[i1, j1];
                    // Pairs present in both operands are summed; qe1's value is assigned first and
                    // qe2's is added on top of it.
                    if (i2 != -1 && j2 != -1)
                        qe.Expression.P[i, j] += qe2.Expression.P[i2, j2];
                }
                if (i1 != -1)
                    qe.Expression.Q[i] = qe1.Expression.Q[i1];
                if (i2 != -1)
                    qe.Expression.Q[i] += qe2.Expression.Q[i2];
            }
            qe.Expression.R = qe1.Expression.R + qe2.Expression.R;
            return qe;
        }

        public static QuadraticExpression operator -(QuadraticExpression qe1, QuadraticExpression qe2)
        {
            // Uses the same merge and slot mapping as addition, but subtracts qe2's coefficients
            // instead of adding them; the constant becomes qe1.R - qe2.R.
            List<int> VariableIndices = new List<int>(qe1.VariableIndices);
            foreach (int v in qe2.VariableIndices)
                if (!VariableIndices.Contains(v))
                    VariableIndices.Add(v);
            VariableIndices.Sort();

            QuadraticExpression qe = new QuadraticExpression(VariableIndices.Count);
            for (int i = 0; i < qe.VariableIndices.Length; i++)
                qe.VariableIndices[i] = VariableIndices[i];

            for (int i = 0; i < qe.Expression.N; i++)
            {
                int i1 = Array.IndexOf(qe1.VariableIndices, VariableIndices[i]);
                int i2 = Array.IndexOf(qe2.VariableIndices, VariableIndices[i]);
                for (int j = i; j < qe.Expression.N; j++)
                {
                    int j1 = Array.IndexOf(qe1.VariableIndices, VariableIndices[j]);
                    int j2 = Array.IndexOf(qe2.VariableIndices, VariableIndices[j]);
                    if (i1 != -1 && j1 != -1)
                        qe.Expression.P[i, j] = qe1.Expression.P[i1, j1];
                    if (i2 != -1 && j2 != -1)
                        qe.Expression.P[i, j] -= qe2.Expression.P[i2, j2];
                }
                if (i1 != -1)
                    qe.Expression.Q[i] = qe1.Expression.Q[i1];
                if (i2 != -1)
                    qe.Expression.Q[i] -= qe2.Expression.Q[i2];
            }
            qe.Expression.R = qe1.Expression.R - qe2.Expression.R;
            return qe;
        }

        public static QuadraticExpression operator -(QuadraticExpression qe1)
        {
            // Keeps qe1's slot layout and negates every upper-triangle P entry, every Q entry and
            // R.
            QuadraticExpression qe = new QuadraticExpression(qe1.Expression.N);
            for (int i = 0; i < qe.VariableIndices.Length; i++)
                qe.VariableIndices[i] = qe1.VariableIndices[i];

            for (int i = 0; i < qe.Expression.N; i++)
            {
                for (int j = i; j < qe.Expression.N; j++)
                {
                    qe.Expression.P[i, j] = -qe1.Expression.P[i, j];
                }
                qe.Expression.Q[i] = -qe1.Expression.Q[i];
            }
            qe.Expression.R = -qe1.Expression.R;
            return qe;
        }


        /// <summary>
        /// Only Q and R of both operands are read, so the result is the product of two affine
        /// functions (Q·x + R). Any P terms the operands hold do not enter the result.
        /// </summary>
        public static QuadraticExpression operator *(QuadraticExpression qe1, QuadraticExpression qe2)
        {
            List<int> VariableIndices = new List<int>(qe1.VariableIndices);
            foreach (int v in qe2.VariableIndices)
                if (!VariableIndices.Contains(v))
                    VariableIndices.Add(v);
            VariableIndices.Sort();

            QuadraticExpression qe = new QuadraticExpression(VariableIndices.Count);
            for (int i = 0; i < qe.VariableIndices.Length; i++)
                qe.VariableIndices[i] = VariableIndices[i];

            // Full, non-symmetric product matrix in merged slots: p[a,b] collects qe1's
            // coefficient for the variable in slot a times qe2's coefficient for the variable in
            // slot b.
            double[,] p = new double[qe.Expression.N, qe.Expression.N];

            for (int i = 0; i < qe1.Expression.N; i++)
            {
                for (int j = 0; j < qe2.Expression.N; j++)
                {
                    int i1 = Array.IndexOf(qe.VariableIndices, qe1.VariableIndices[i]);
                    int j2 = Array.IndexOf(qe.VariableIndices, qe2.VariableIndices[j]);


                    p[i1, j2] += qe1.Expression.Q[i] * qe2.Expression.Q[j];
                }
            }
            for (int i = 0; i < qe.Expression.N; i++)
            {
                for (int j = i; j < qe.Expression.N; j++)
                {
                    // Folding p into the upper triangle as p[i,j] + p[j,i] doubles the diagonal,
                    // which fits ½·xᵀPx. For (x+1)·(x+1), p[0,0] = 1 gives P = 2, Q gets 1 + 1 = 2
                    // and R = 1, i.e. x² + 2x + 1.
                    qe.Expression.P[i, j] = p[i, j] + p[j, i];
                }
            }

            // Each operand's linear part times the other operand's constant goes into Q at the
            // merged slot.
            for (int i = 0; i < qe1.Expression.N; i++)
            {
                int i1 = Array.IndexOf(qe.VariableIndices, qe1.VariableIndices[i]);
                qe.Expression.Q[i1] += qe1.Expression.Q[i] * qe2.Expression.R;
            }
            for (int j = 0; j < qe2.Expression.N; j++)
            {
                int j2 = Array.IndexOf(qe.VariableIndices, qe2.VariableIndices[j]);
                qe.Expression.Q[j2] += qe1.Expression.R * qe2.Expression.Q[j];
            }
            qe.Expression.R = qe1.Expression.R * qe2.Expression.R;
            return qe;
        }

        /// <summary>
        /// Scales every coefficient and the constant by d2, keeping the slot layout.
        /// </summary>
        public static QuadraticExpression operator *(QuadraticExpression qe1, double d2)
        {
            QuadraticExpression qe = new QuadraticExpression(qe1.Expression.N);
            for (int i = 0; i < qe.VariableIndices.Length; i++)
                qe.VariableIndices[i] = qe1.VariableIndices[i];

            for (int i = 0; i < qe.Expression.N; i++)
            {
                for (int j = i; j < qe.Expression.N; j++)
                {
                    qe.Expression.P[i, j] = qe1.Expression.P[i, j] * d2;
                }
                qe.Expression.Q[i] = qe1.Expression.Q[i] * d2;
            }
            qe.Expression.R = qe1.Expression.R * d2;
            return qe;
        }

        /// <summary>
        /// Divides every coefficient and the constant by d2, keeping the slot layout; AreaItem uses
        /// this to turn an area into a share of the parcel.
        /// </summary>
        public static QuadraticExpression operator /(QuadraticExpression qe1, double d2)
        {
            QuadraticExpression qe = new QuadraticExpression(qe1.Expression.N);
            for (int i = 0; i < qe.VariableIndices.Length; i++)
                qe.VariableIndices[i] = qe1.VariableIndices[i];

            for (int i = 0; i < qe.Expression.N; i++)
            {
                for (int j = i; j < qe.Expression.N; j++)
                {
                    qe.Expression.P[i, j] = qe1.Expression.P[i, j] / d2;
                }
                qe.Expression.Q[i] = qe1.Expression.Q[i] / d2;
            }
            qe.Expression.R = qe1.Expression.R / d2;
            return qe;
        }


    }
}
