using System;
using System.Collections.Generic;
using System.Linq;

using ProceduralMass.Common;
using ProceduralMass.Mass;
using ProceduralMass.Mass.Shape;
using ProceduralMass.Optimization;
using ProceduralMass.Utility;

namespace ProceduralMass.Variation
{
    /// <summary>
    /// Walks one building away from its present shape within the span of Basis. Each step goes
    /// VectorLength along the tangent of the energy's level set (the part of a random direction of
    /// the span that leaves the energy unchanged to first order), is projected back onto the linear
    /// constraints by the QP of Optimization, and a line search along the gradient then brings the
    /// energy to TargetEnergy.
    /// </summary>
    public class TangentVariation
    {
        public class StepEventArgs : EventArgs
        {
            public int Step { get; set; }
            public StepEventArgs(int step)
            {
                Step = step;
            }
        }

        /// <summary>
        /// Each step raises these in turn: with the building at the unprojected step, after the
        /// projection, and after the line search.
        /// </summary>
        public event EventHandler<StepEventArgs> BeforeProjection;
        public event EventHandler<StepEventArgs> AfterProjection;
        public event EventHandler<StepEventArgs> AfterLineSearch;

        private CornerGenerator CG = new CornerGenerator();

        /// <summary>
        /// Optimization procedure.
        /// </summary>
        public ConstrainedGradientOptimization Optimization { get; set; }

        /// <summary>
        /// The index of building to generate.
        /// </summary>
        public int BuildingIndex { get; set; }

        private MassBuilding Building { get { return Optimization.Buildings[BuildingIndex]; } }

        private Parcel Parcel { get { return Optimization.Parcels[BuildingIndex]; } }

        /// <summary>
        /// The energy is taken with the items' real values (ForceRealValue).
        /// </summary>
        public bool ExactEnergy { get; set; }

        /// <summary>
        /// The building moves within the span of these vectors, 4 entries per rectangle. When null,
        /// the eigenvectors of the 5 smallest eigenvalues of the energy's Hessian are taken, as in
        /// RandomVariation.
        /// </summary>
        public float[][] Basis { get; set; }

        /// <summary>
        /// The walk stops after a step shorter than this.
        /// </summary>
        public float LengthThreshold { get; set; }

        /// <summary>
        /// The most steps of a walk.
        /// </summary>
        public int StepNumber { get; set; }

        /// <summary>
        /// The total energy the walk keeps to; each line search ends at or just below it.
        /// </summary>
        public float TargetEnergy { get; set; }

        /// <summary>
        /// Length of a step before projection and line search.
        /// </summary>
        public float VectorLength { get; set; }

        /// <summary>
        /// Walks the building at most StepNumber steps and returns the distance from its start.
        /// </summary>
        public double Generate()
        {
            // The QP sees only the plain rectangles; the corners are regenerated at the end.
            CG.Building = Building;
            CG.Parcel = Parcel;
            CG.AnalysisParcel();
            CG.RemoveCorner();

            Optimization.Prepare(Building, -1, BuildingIndex);
            float[][] bases = Basis;
            if (bases == null)
            {
                float[] eigenValues;
                Eigen.CalEigen(Optimization.CalHessian(Building), 5, out bases, out eigenValues);
            }

            double[] start = GetX();
            int n = start.Length;

            // Orthonormal rows spanning the basis (Gram-Schmidt; dependent rows are dropped).
            List<double[]> span = new List<double[]>();
            foreach (float[] b in bases)
            {
                double[] u = new double[n];
                for (int i = 0; i < n; i++)
                {
                    u[i] = b[i];
                }
                foreach (double[] v in span)
                {
                    Add(u, v, -Dot(u, v));
                }
                double len = Math.Sqrt(Dot(u, u));
                if (len > Settings.NumericThreshold)
                {
                    for (int i = 0; i < n; i++)
                    {
                        u[i] /= len;
                    }
                    span.Add(u);
                }
            }

            // The walk keeps one random direction of the span; each step takes its tangent part.
            double[] walk = new double[n];
            foreach (double[] v in span)
            {
                Add(walk, v, RandomGenerator.RandomNormal());
            }

            double[] x = start;
            for (int step = 0; step < StepNumber; step++)
            {
                Optimization.Prepare(Building, -1, BuildingIndex);
                QP qp = Optimization.GenerateQP(Building, Parcel);

                // The tangent part of the walk's direction: without its component along the
                // gradient within the span, VectorLength long.
                double[] g = Gradient(span);
                double gg = Dot(g, g);
                double[] d = (double[])walk.Clone();
                if (gg > 0)
                {
                    Add(d, g, -Dot(d, g) / gg);
                }
                double dLength = Math.Sqrt(Dot(d, d));
                double[] y = (double[])x.Clone();
                if (dLength > 0)
                {
                    Add(y, d, VectorLength / dLength);
                }
                Apply(y, true);
                if (BeforeProjection != null)
                {
                    BeforeProjection(this, new StepEventArgs(step));
                }

                // The feasible point closest to y, as ConstrainedGradientOptimization projects its
                // steps; a failed solve keeps x.
                for (int k = 0; k < n; k++)
                {
                    qp.Objective.Q[k] = -y[k] * 2;
                }
                y = qp.Solve(x);
                if (qp.Flag != 1 && (qp.Flag != 0 || !qp.TestSatisfy(y)))
                {
                    y = x;
                }
                Apply(y, true);
                if (AfterProjection != null)
                {
                    AfterProjection(this, new StepEventArgs(step));
                }

                Apply(LineSearch(qp, span, y), true);
                if (AfterLineSearch != null)
                {
                    AfterLineSearch(this, new StepEventArgs(step));
                }

                double[] last = x;
                x = GetX();
                if (Distance(last, x) < LengthThreshold)
                {
                    break;
                }
            }

            CG.GenerateCorner();
            return Distance(start, x);
        }

        /// <summary>
        /// The energy's gradient at the building's present shape, within the span.
        /// </summary>
        private double[] Gradient(List<double[]> span)
        {
            // CalGradient points downhill.
            float[] descent = Optimization.CalGradient(Building);
            double[] g = new double[descent.Length];
            foreach (double[] v in span)
            {
                double f = 0;
                for (int i = 0; i < g.Length; i++)
                {
                    f -= descent[i] * v[i];
                }
                Add(g, v, f);
            }
            return g;
        }

        /// <summary>
        /// From y along the gradient within the span, downhill when the energy is above
        /// TargetEnergy and uphill when below, to where it meets TargetEnergy (by bisection, on
        /// the side at or below it). The line keeps to the QP's equalities and stops at its
        /// inequalities, and goes at most VectorLength.
        /// </summary>
        private double[] LineSearch(QP qp, List<double[]> span, double[] y)
        {
            int n = y.Length;
            double[] g = Gradient(span);
            float energy = Optimization.CalCurrentTotalEnergy(ExactEnergy);
            double sign = energy > TargetEnergy ? -1 : 1;

            // The rows of the equalities are taken out of the direction.
            List<double[]> rows = new List<double[]>();
            for (int i = 0; i < qp.Constraints.Count; i++)
            {
                if (qp.Constraints[i].IsEquality)
                {
                    double[] a = Row(qp, i, n);
                    foreach (double[] r in rows)
                    {
                        Add(a, r, -Dot(a, r));
                    }
                    double len = Math.Sqrt(Dot(a, a));
                    if (len > Settings.NumericThreshold)
                    {
                        for (int k = 0; k < n; k++)
                        {
                            a[k] /= len;
                        }
                        rows.Add(a);
                    }
                }
            }
            foreach (double[] r in rows)
            {
                Add(g, r, -Dot(g, r));
            }
            double gLength = Math.Sqrt(Dot(g, g));
            if (gLength < Settings.NumericThreshold)
            {
                return y;
            }
            for (int k = 0; k < n; k++)
            {
                g[k] *= sign / gLength;
            }

            double sMax = VectorLength;
            for (int i = 0; i < qp.Constraints.Count; i++)
            {
                if (!qp.Constraints[i].IsEquality)
                {
                    double[] a = Row(qp, i, n);
                    double w = Dot(a, g);
                    if (w > 0)
                    {
                        sMax = Math.Min(sMax, Math.Max(0, -(Dot(a, y) + qp.Constraints[i].R) / w));
                    }
                }
            }

            // Whether the point s along the line is still on the start's side of TargetEnergy.
            double[] z = new double[n];
            Func<double, bool> notCrossed = s =>
            {
                for (int k = 0; k < n; k++)
                {
                    z[k] = y[k] + s * g[k];
                }
                Apply(z, false);
                return (Optimization.CalCurrentTotalEnergy(ExactEnergy) - TargetEnergy) * sign < 0;
            };
            double lo = 0, hi = sMax;
            if (notCrossed(sMax))
            {
                lo = sMax;
            }
            else
            {
                for (int i = 0; i < 10; i++)
                {
                    double mid = (lo + hi) / 2;
                    if (notCrossed(mid))
                    {
                        lo = mid;
                    }
                    else
                    {
                        hi = mid;
                    }
                }
            }
            double t = sign < 0 ? hi : lo;
            for (int k = 0; k < n; k++)
            {
                z[k] = y[k] + t * g[k];
            }
            return z;
        }

        /// <summary>
        /// The coefficients of constraint i over all n variables.
        /// </summary>
        private static double[] Row(QP qp, int i, int n)
        {
            double[] a = new double[n];
            for (int j = 0; j < qp.Constraints[i].N; j++)
            {
                a[qp.VariableIndices[i][j]] += qp.Constraints[i].Q[j];
            }
            return a;
        }

        /// <summary>
        /// The number of constraints of the QP at the building's present shape that hold with
        /// equality: the equalities met and the inequalities at their bound.
        /// </summary>
        public int CountConstraints()
        {
            CG.Building = Building;
            CG.Parcel = Parcel;
            CG.AnalysisParcel();
            CG.RemoveCorner();

            Optimization.Prepare(Building, -1, BuildingIndex);
            QP qp = Optimization.GenerateQP(Building, Parcel);
            double[] x = GetX();
            int count = 0;
            for (int i = 0; i < qp.Constraints.Count; i++)
            {
                double[] values = qp.VariableIndices[i].Select(k => x[k]).ToArray();
                double left;
                qp.Constraints[i].Verify(out left, values);
                // The tolerance of QP.TestSatisfy.
                if (Math.Abs(left) < Settings.NumericThreshold * 4)
                {
                    count++;
                }
            }

            CG.GenerateCorner();
            return count;
        }

        /// <summary>
        /// Get the parameter vector of the rectangles, the result is [X,Y,Size1,Size2,...]
        /// </summary>
        public double[] GetX()
        {
            List<MassRectangle> shapes = Building.Shapes.OfType<MassRectangle>().ToList();
            double[] x = new double[shapes.Count << 2];
            for (int i = 0; i < shapes.Count; i++)
            {
                x[i << 2] = shapes[i].X;
                x[(i << 2) | 1] = shapes[i].Y;
                x[(i << 2) | 2] = shapes[i].Size1;
                x[(i << 2) | 3] = shapes[i].Size2;
            }
            return x;
        }

        /// <summary>
        /// Apply the parameter vector to the rectangles. With check the values go through the
        /// shapes' setters (the size clamp, the bounds and the building's change notice); without,
        /// they are written directly, as ConstrainedGradientOptimization writes its results.
        /// </summary>
        public void Apply(double[] x, bool check)
        {
            int i = 0;
            foreach (MassRectangle shape in Building.Shapes.OfType<MassRectangle>())
            {
                if (check)
                {
                    shape.X = (float)x[i << 2];
                    shape.Y = (float)x[(i << 2) | 1];
                    shape.Size1 = (float)x[(i << 2) | 2];
                    shape.Size2 = (float)x[(i << 2) | 3];
                }
                else
                {
                    shape.ApplyWithoutCheck((float)x[i << 2], (float)x[(i << 2) | 1], (float)x[(i << 2) | 2], (float)x[(i << 2) | 3]);
                }
                i++;
            }
        }

        /// <summary>
        /// Generate a random unit vector, 4 entries per rectangle.
        /// </summary>
        public double[] RandomDirection()
        {
            double[] dir = new double[Building.Shapes.OfType<MassRectangle>().Count() << 2];
            for (int i = 0; i < dir.Length; i++)
            {
                dir[i] = RandomGenerator.RandomNormal();
            }
            double len = Math.Sqrt(Dot(dir, dir));
            for (int i = 0; i < dir.Length; i++)
            {
                dir[i] /= len;
            }
            return dir;
        }

        private static double Dot(double[] a, double[] b)
        {
            double sum = 0;
            for (int i = 0; i < a.Length; i++)
            {
                sum += a[i] * b[i];
            }
            return sum;
        }

        private static double Distance(double[] a, double[] b)
        {
            double sum = 0;
            for (int i = 0; i < a.Length; i++)
            {
                sum += (a[i] - b[i]) * (a[i] - b[i]);
            }
            return Math.Sqrt(sum);
        }

        /// <summary>
        /// a += f * b
        /// </summary>
        private static void Add(double[] a, double[] b, double f)
        {
            for (int i = 0; i < a.Length; i++)
            {
                a[i] += f * b[i];
            }
        }
    }
}
