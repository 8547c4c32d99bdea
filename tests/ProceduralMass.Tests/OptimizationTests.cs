using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ProceduralMass.Optimization;
using Xunit;

namespace ProceduralMass.Tests
{
    // QP, QCQP and Eigen solve through Solver, the MATLAB stand-in and octave-cli.
    public class OptimizationTests
    {
        // Minimise (x0-3)^2 + (x1-3)^2, written as 1/2 x'(2I)x - 6x0 - 6x1.
        private static QuadraticObjective Objective()
        {
            var objective = new QuadraticObjective(2);
            objective.P[0, 0] = objective.P[1, 1] = 2;
            objective.Q[0] = objective.Q[1] = -6;
            return objective;
        }

        [Fact]
        public void QPStopsOnItsActiveInequality()
        {
            var qp = new QP(Objective());
            var c = new LinearConstraint(2, false);   // x0 + x1 - 2 <= 0
            c.Q[0] = c.Q[1] = 1;
            c.R = -2;
            qp.AddConstraint(c, 0, 1);
            qp.AnayliseConstraints();

            double[] x = qp.Solve(new double[] { 0, 0 });

            Assert.Equal(1, qp.Flag);
            Assert.Equal(1, x[0], 6);
            Assert.Equal(1, x[1], 6);
        }

        [Fact]
        public void InfeasibleQPReturnsMinusTwo()
        {
            var qp = new QP(Objective());
            var eq = new LinearConstraint(new[] { "x" }, true);    // x1 - 3 = 0
            eq.Q["x"] = 1;
            eq.R = -3;
            var le = new LinearConstraint(new[] { "x" }, false);   // x1 - 1 <= 0
            le.Q["x"] = 1;
            le.R = -1;
            qp.AddConstraint(eq, 1);
            qp.AddConstraint(le, 1);
            qp.AnayliseConstraints();

            qp.Solve(new double[] { 0, 0 });

            Assert.Equal(-2, qp.Flag);
        }

        [Fact]
        public void ContradictingDependentEqualitiesReturnMinusTwo()
        {
            // x0 - 1 = 0 and -x0 = 0: one row is dropped as dependent before the solve, and still broken after it.
            var qp = new QP(Objective());
            var one = new LinearConstraint(new[] { "x" }, true);
            one.Q["x"] = 1;
            one.R = -1;
            var zero = new LinearConstraint(new[] { "x" }, true);
            zero.Q["x"] = -1;
            qp.AddConstraint(one, 0);
            qp.AddConstraint(zero, 0);
            qp.AnayliseConstraints();

            qp.Solve(new double[] { 0, 0 });

            Assert.Equal(-2, qp.Flag);
        }

        [Fact]
        public void StepQPWithFloatNoiseInItsRowsReturnsAFeasiblePoint()
        {
            // A step QP saved from Time Lapse: two rectangles whose start breaks the 1.2 thickness rows, and rows
            // holding a right angle's float noise (4.4e-8 for 0). Octave's qp looked for a feasible start by
            // an LP of its own, and glpk looped on it for ever.
            // Lines: the start, the objective's linear term (P is 2I), then one constraint each as
            // "I or E, R | variable indices | coefficients".
            Func<string, double[]> numbers = s => s.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            string[] lines = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "StepQPWithFloatNoise.txt"));
            double[] x0 = numbers(lines[0]);
            var objective = new QuadraticObjective(x0.Length);
            double[] q = numbers(lines[1]);
            for (int i = 0; i < x0.Length; i++)
            {
                objective.P[i, i] = 2;
                objective.Q[i] = q[i];
            }
            var qp = new QP(objective);
            foreach (string line in lines.Skip(2))
            {
                string[] parts = line.Split('|');
                double[] coefficients = numbers(parts[2]);
                var c = new LinearConstraint(coefficients.Length, parts[0][0] == 'E');
                for (int j = 0; j < coefficients.Length; j++)
                {
                    c.Q[j] = coefficients[j];
                }
                c.R = numbers(parts[0].Substring(1))[0];
                qp.AddConstraint(c, numbers(parts[1]).Select(v => (int)v).ToArray());
            }
            qp.AnayliseConstraints();

            var solve = Task.Run(() => qp.Solve(x0));

            Assert.True(solve.Wait(TimeSpan.FromSeconds(60)), "SolveQP did not return");
            Assert.Equal(1, qp.Flag);
            Assert.True(qp.TestSatisfy(solve.Result));
        }

        [Fact]
        public void QCQPEndsOnTheCircle()
        {
            var qcqp = new QCQP(Objective());
            var c = new QuadraticConstraint(2, false);   // x0^2 + x1^2 - 4 <= 0
            c.P[0, 0] = c.P[1, 1] = 2;
            c.R = -4;
            qcqp.AddConstraint(c, new[] { 0, 1 });
            qcqp.AnayliseConstraints();

            double[] x = qcqp.Solve(new double[] { 0.5, 0.5 });

            Assert.Equal(1, qcqp.Flag);
            Assert.Equal(4, x[0] * x[0] + x[1] * x[1], 5);
            Assert.Equal(Math.Sqrt(2), x[0], 5);
            Assert.Equal(Math.Sqrt(2), x[1], 5);
        }

        [Fact]
        public void CalEigenGivesTheLowestPairs()
        {
            PSymmMatrix m = new QuadraticObjective(3).P;   // eigenvalues 1, 3 and 5
            m[0, 0] = m[1, 1] = 2;
            m[0, 1] = 1;
            m[2, 2] = 5;

            float[][] vectors;
            float[] values;
            Eigen.CalEigen(m, 2, out vectors, out values);

            Assert.Equal(1, values[0], 5);
            Assert.Equal(3, values[1], 5);
            for (int k = 0; k < 2; k++)
            {
                for (int i = 0; i < 3; i++)
                {
                    double mv = 0;
                    for (int j = 0; j < 3; j++)
                    {
                        mv += m[i, j] * vectors[k][j];
                    }
                    Assert.Equal(values[k] * vectors[k][i], mv, 5);
                }
            }
            Assert.Equal(0.5, vectors[0][0] * vectors[0][0], 5);
        }
    }
}
