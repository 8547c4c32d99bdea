/*
 * Evaluates a set of quadratic expressions over the position and size variables of a building's
 * shapes, together with their gradients and Hessians. Each expression works on its own local
 * variable order, and VariableIndices maps those positions to global indices that encode a shape
 * and a field. GenerateGradient must run after Expressions and VariableIndices are filled, and
 * GenerateHessian must run after GenerateGradient, because it reads Gradients. The CalCurrent
 * methods then read live shape values and scatter the results into arrays and matrices sized for
 * all rectangle variables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProceduralMass.Optimization;
using ProceduralMass.Mass;
using ProceduralMass.Common;
using ProceduralMass.Mass.Shape;

namespace ProceduralMass.Variation
{
    public class VariationItem
    {
        public VariationItem()
        {
        }

        public MassBuilding Building { get; set; }
        /// <summary>
        /// Expressions, VariableIndices, Gradients and Hessians are parallel lists, so entry i of
        /// each belongs to the same expression.
        /// </summary>
        public List<QuadraticConstraint> Expressions { get; protected set; }
        /// <summary>
        /// Each array maps an expression's local variable position to the global index shapeIndex *
        /// 4 + field, where field 0 is X, 1 is Y, 2 is Size1 and 3 is Size2.
        /// </summary>
        public List<int[]> VariableIndices { get; protected set; }

        public bool IsHardConstraint { get; set; }
        public List<LinearConstraint[]> Gradients { get; protected set; }
        public List<PSymmMatrix> Hessians { get; protected set; }

        public float Weight { get; set; }

        public virtual bool Verify()
        {
            // The base implementation always reports false.
            return false;
        }
        /// <summary>
        /// Builds one linear expression per variable, taking its coefficients from row i of P and
        /// its constant from Q[i].
        /// </summary>
        protected LinearConstraint[] GenerateGradient(QuadraticConstraint qc)
        {
            LinearConstraint[] lcs = new LinearConstraint[qc.N];
            for (int i = 0; i < qc.N; i++)
            {
                lcs[i] = new LinearConstraint(qc.N, true);
                for (int j = 0; j < qc.N; j++)
                {
                    lcs[i].Q[j] = qc.P[i, j];
                }
                lcs[i].R = qc.Q[i];
            }
            return lcs;
        }
        public virtual void GenerateGradient()
        {
            // Gradients is rebuilt from scratch on each call, one entry per expression.
            if (Gradients == null)
                Gradients = new List<LinearConstraint[]>();
            Gradients.Clear();

            foreach (QuadraticConstraint expr in Expressions)
            {
                Gradients.Add(GenerateGradient(expr));
            }
        }
        /// <summary>
        /// Copies the gradient coefficients into a matrix, assigning only the entries with j &gt;=
        /// i.
        /// </summary>
        public PSymmMatrix GenerateHessian(LinearConstraint[] lcs)
        {
            PSymmMatrix H = new PSymmMatrix(lcs.Length);
            for (int i = 0; i < H.N; i++)
            {
                for (int j = i; j < H.N; j++)
                {
                    H[i, j] = lcs[i].Q[j];
                }
            }
            return H;
        }
        public virtual void GenerateHessian()
        {
            if (Hessians == null)
                Hessians = new List<PSymmMatrix>();
            Hessians.Clear();

            foreach (LinearConstraint[] lcs in Gradients)
            {
                Hessians.Add(GenerateHessian(lcs));
            }
        }

        public float CalCurrentValue(QuadraticConstraint qc, int[] variableIndices)
        {
            double[] values = new double[qc.N];
            for (int i = 0; i < qc.N; i++)
            {
                int idx = variableIndices[i];
                // idx >> 2 selects the shape and idx & 3 selects the field, so idx 9 reads the Y
                // of shape 2.
                MassRectangle shape = Building.Shapes[idx >> 2] as MassRectangle;
                switch (idx & 3)
                {
                    case 0:
                        values[i] = shape.X;
                        break;
                    case 1:
                        values[i] = shape.Y;
                        break;
                    case 2:
                        values[i] = shape.Size1;
                        break;
                    case 3:
                        values[i] = shape.Size2;
                        break;
                }
            }

            double result;
            // The return value of Verify is ignored; only the computed result is used.
            qc.Verify(out result, values);

            return (float)result;
        }
        public virtual List<float> CalCurrentValue()
        {
            List<float> results = new List<float>();
            int i = 0;
            foreach (QuadraticConstraint qc in Expressions)
            {
                results.Add(CalCurrentValue(qc, VariableIndices[i]));
                i++;
            }
            return results;
        }

        protected float[] CalCurrentGradient(LinearConstraint[] lcs, int[] variableIndices)
        {
            // The result is dense over all global variables and sized from the number of
            // MassRectangle shapes; positions this expression does not use stay 0.
            float[] results = new float[ShapeCount * 4];

            int i = 0;
            foreach (LinearConstraint lc in lcs)
            {
                double[] values = new double[lc.N];
                for (int j = 0; j < lc.N; j++)
                {
                    int idx = variableIndices[j];
                    MassRectangle shape = Building.Shapes[idx >> 2] as MassRectangle;
                    switch (idx & 3)
                    {
                        case 0:
                            values[j] = shape.X;
                            break;
                        case 1:
                            values[j] = shape.Y;
                            break;
                        case 2:
                            values[j] = shape.Size1;
                            break;
                        case 3:
                            values[j] = shape.Size2;
                            break;
                    }
                }

                double result;
                lc.Verify(out result, values);
                // Component i of the gradient is written at its global index.
                results[variableIndices[i]] = (float)result;

                i++;
            }

            return results;
        }

        public virtual List<float[]> CalCurrentGradient()
        {
            List<float[]> results = new List<float[]>();

            int i = 0;
            foreach (LinearConstraint[] lcs in Gradients)
            {
                results.Add(CalCurrentGradient(lcs, VariableIndices[i]));
                i++;
            }

            return results;
        }

        protected int ShapeCount
        {
            get
            {
                return Building.Shapes.Count(ms => ms is MassRectangle);
            }
        }

        /// <summary>
        /// Writes the local matrix into a global one of side ShapeCount * 4, covering every (i, j)
        /// pair rather than just one triangle.
        /// </summary>
        public PSymmMatrix CalCurrentHessian(PSymmMatrix psm, int[] variableIndices)
        {
            PSymmMatrix result =
                new PSymmMatrix(ShapeCount * 4);

            for (int i = 0; i < psm.N; i++)
            {
                for (int j = 0; j < psm.N; j++)
                {
                    result[variableIndices[i], variableIndices[j]] = psm[i, j];
                }
            }

            return result;
        }

        public virtual List<PSymmMatrix> CalCurrentHessian()
        {
            List<PSymmMatrix> results = new List<PSymmMatrix>();

            int i = 0;
            foreach (PSymmMatrix hessian in Hessians)
            {
                results.Add(CalCurrentHessian(hessian, VariableIndices[i]));
                i++;
            }

            return results;
        }

        public virtual bool HasExpression
        {
            get;
            protected set;
        }
        public bool ForceRealValue { get; set; }
    }
}
