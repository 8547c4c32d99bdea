using ProceduralMass.Mass;
using ProceduralMass.Mass.Shape;
using ProceduralMass.Optimization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ProceduralMass.Variation
{
    /// <summary>
    /// Blends the original building with its variants (the same rectangles in the same order) so
    /// that goal lines reach their goal values. The blend is convex: variant i takes weight w_i and
    /// the original 1 - Σw, with every w_i ≥ 0, so the linear layout constraints the original and
    /// its variants all satisfy still hold. Among the blends meeting the goals, a QP picks the one
    /// with the smallest weights.
    /// </summary>
    public class VariationInterpolation
    {
        /// <summary>
        /// The building the blend starts from. Rotations and floors are taken from it.
        /// </summary>
        public MassBuilding Original { get; set; }

        /// <summary>
        /// The variants of Original.
        /// </summary>
        public List<MassBuilding> Buildings { get; set; }

        /// <summary>
        /// The QP flag of the last solve: 1 solved, 0 iteration limit, -2 infeasible goals. When the
        /// solve fails, the result is Original unchanged.
        /// </summary>
        public int Flag { get; protected set; }

        /// <summary>
        /// One goal per line: shape index, line index and goal value, tab-separated.
        /// </summary>
        public static List<VariationGoal> LoadGoal(string path)
        {
            var goals = new List<VariationGoal>();
            using (StreamReader reader = new StreamReader(path))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Trim().Length > 0)
                        goals.Add(VariationGoal.Parse(line));
                }
            }
            return goals;
        }

        /// <summary>
        /// The value of a line is the position of that side of the rectangle across it, along the
        /// rectangle's own axes: with rotation 0, line 0 is the bottom y, 1 the right x, 2 the top y
        /// and 3 the left x.
        /// </summary>
        public MassBuilding InterpolateWithGoal(List<VariationGoal> goals)
        {
            var x0 = GetX(Original);
            var names = new string[Buildings.Count];
            var dx = new double[Buildings.Count][];
            for (int i = 0; i < Buildings.Count; i++)
            {
                names[i] = "W" + i.ToString();
                var xi = GetX(Buildings[i]);
                dx[i] = new double[x0.Length];
                for (int j = 0; j < x0.Length; j++)
                    dx[i][j] = xi[j] - x0[j];
            }

            // Minimise Σw² subject to w ≥ 0, Σw ≤ 1 and one equality per goal.
            var qp = new QP(new QuadraticObjective(names));
            var all = Enumerable.Range(0, names.Length).ToArray();
            var sum = new LinearConstraint(names, false);
            sum.R = -1;
            for (int i = 0; i < names.Length; i++)
            {
                qp.Objective.P[i, i] = 2.0f;
                LinearConstraint ln = new LinearConstraint(new string[] { names[i] }, false);
                ln.Q.Values[0] = -1f;
                qp.AddConstraint(ln, i);
                sum.Q[i] = 1;
            }
            qp.AddConstraint(sum, all);
            foreach (var goal in goals)
            {
                var coef = GetLineCoeff(Original.Shapes[goal.Shape], goal.Line);
                var ln = new LinearConstraint(names, true);
                for (int i = 0; i < names.Length; i++)
                    ln.Q[i] = LineValue(coef, dx[i], goal.Shape);
                ln.R = LineValue(coef, x0, goal.Shape) - goal.Goal;
                qp.AddConstraint(ln, all);
            }
            qp.AnayliseConstraints();

            var w = qp.Solve(new double[names.Length]);
            Flag = qp.Flag;
            // As in ConstrainedGradientOptimization, a failed solve keeps the original.
            if (Flag != 1 && (Flag != 0 || !qp.TestSatisfy(w)))
                w = new double[names.Length];

            var result = (MassBuilding)Original.Clone();
            for (int i = 0; i < result.Shapes.Count; i++)
            {
                var x = new double[4];
                for (int k = 0; k < 4; k++)
                {
                    x[k] = x0[(i << 2) | k];
                    for (int j = 0; j < w.Length; j++)
                        x[k] += w[j] * dx[j][(i << 2) | k];
                }
                var shape = result.Shapes[i] as MassRectangle;
                shape.X = (float)x[0];
                shape.Y = (float)x[1];
                shape.Size1 = (float)x[2];
                shape.Size2 = (float)x[3];
            }
            return result;
        }

        /// <summary>
        /// Get the parameter vector, the result is [X,Y,Size1,Size2,...]
        /// </summary>
        private static double[] GetX(MassBuilding building)
        {
            var x = new double[building.Shapes.Count << 2];
            for (int i = 0; i < building.Shapes.Count; i++)
            {
                var shape = building.Shapes[i] as MassRectangle;
                x[i << 2] = shape.X;
                x[(i << 2) | 1] = shape.Y;
                x[(i << 2) | 2] = shape.Size1;
                x[(i << 2) | 3] = shape.Size2;
            }
            return x;
        }

        /// <summary>
        /// Coefficients of a side's position on X, Y, Size1 and Size2: lines 0 and 2 project on the
        /// rectangle's second axis (∓ half of Size2), lines 1 and 3 on its first axis (± half of
        /// Size1).
        /// </summary>
        private static double[] GetLineCoeff(MassShape ms, int line)
        {
            double[] coef = new double[4];
            switch (line)
            {
                case 0:
                case 2:
                    coef[0] = -Math.Sin(ms.Rotation);
                    coef[1] = Math.Cos(ms.Rotation);
                    coef[3] = line == 0 ? -0.5 : 0.5;
                    break;
                case 1:
                case 3:
                    coef[0] = Math.Cos(ms.Rotation);
                    coef[1] = Math.Sin(ms.Rotation);
                    coef[2] = line == 1 ? 0.5 : -0.5;
                    break;
            }
            return coef;
        }

        private static double LineValue(double[] coef, double[] x, int shape)
        {
            double value = 0;
            for (int k = 0; k < 4; k++)
                value += coef[k] * x[(shape << 2) | k];
            return value;
        }
    }
}
