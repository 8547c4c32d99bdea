/*
 * Places N points in the plane so that their Euclidean distances match a symmetric dissimilarity
 * matrix, using SMACOF majorization. Solve starts from random or given coordinates and applies the
 * Guttman transform over and over. After each step it measures raw stress and raises
 * AfterEachStep. It stops when the stress drop falls below Threshold or maxIter steps are done,
 * and stores the final layout and stress in X and S.
 */
using System;
using System.Linq;
using ProceduralMass.Optimization;
using ILNumerics;

namespace ProceduralMass.Variation
{
    /// <summary>
    /// Scaling by MajorizAtion of a COmplicateD Function.
    /// </summary>
    public class SMACOF
    {
        private Random rand = new Random();

        public PSymmMatrix Dissimilarity { get; set; }

        public double[,] X { get; protected set; }

        /// <summary>
        /// Stress of the final layout after Solve.
        /// </summary>
        public double S;

        /// <summary>
        /// If the stress function decrease below this value, iteration ends.
        /// </summary>
        public double Threshold = 0.0001;

        /// <summary>
        /// Upper limit on the number of Guttman steps.
        /// </summary>
        public int maxIter = 1000;

        /// <summary>
        /// Random start: each coordinate is uniform in [-max/2, max/2), where max is the largest
        /// dissimilarity, so the point cloud is about as wide as the target distances.
        /// </summary>
        public bool Solve()
        {
            double[,] X0 = new double[Dissimilarity.N, 2];
            double max = 0;
            for (int i = 0; i < Dissimilarity.N; i++)
            {
                for (int j = i; j < Dissimilarity.N; j++)
                {
                    if (Dissimilarity[i, j] > max)
                    {
                        max = Dissimilarity[i, j];
                    }
                }
            }

            for (int i = 0; i < Dissimilarity.N; i++)
            {
                for (int j = 0; j < 2; j++)
                {
                    X0[i, j] = rand.NextDouble() * max - max / 2;
                }
            }
            return Solve(X0);
        }

        public bool Solve(double[,] X0)
        {
            double stress1 = Stress(X0);
            int k = 0;
            while (true)
            {
                k++;
                double[,] X1 = Guttman(X0);
                double stress2 = Stress(X1);
                // Subscribers receive the new layout array itself, the same one later stored in X.
                if (lr != null)
                {
                    lr(this, new StepEventArgs() { StepNumber = k, X = X1, Stress = stress2 });
                }

                // Stops when the drop is below Threshold, which includes any rise in stress, or
                // after maxIter steps; true is returned either way.
                if (stress1 - stress2 < Threshold || k == maxIter)
                {
                    X = X1;
                    S = stress2;
                    break;
                }

                else
                {
                    X0 = X1;
                    stress1 = stress2;
                }
            }
            return true;
        }

        /// <summary>
        /// Raw stress: the sum over pairs i &lt; j of (layout distance - dissimilarity)^2. Points
        /// (0,0) and (3,4) with dissimilarity 4 give 1.
        /// </summary>
        public double Stress(double[,] x)
        {
            double stress = 0;
            for (int i = 0; i < Dissimilarity.N; i++)
            {
                for (int j = i + 1; j < Dissimilarity.N; j++)
                {
                    double dx = x[i, 0] - x[j, 0];
                    double dy = x[i, 1] - x[j, 1];
                    double delta = Math.Sqrt(dx * dx + dy * dy);

                    double ds = delta - Dissimilarity[i, j];
                    stress += ds * ds;
                }
            }
            return stress;
        }

        /// <summary>
        /// One Guttman update with unit weights, new X = (1/N) B(X0) X0, the standard majorization
        /// step that does not increase stress.
        /// </summary>
        public double[,] Guttman(double[,] x0)
        {
            double[,] distX0 = new double[Dissimilarity.N, Dissimilarity.N]; ;
            for (int i = 0; i < Dissimilarity.N; i++)
            {
                for (int j = i + 1; j < Dissimilarity.N; j++)
                {
                    double dx = x0[i, 0] - x0[j, 0];
                    double dy = x0[i, 1] - x0[j, 1];
                    double delta = Math.Sqrt(dx * dx + dy * dy);
                    distX0[i, j] = distX0[j, i] = delta;
                }
            }

            double[,] B = new double[Dissimilarity.N, Dissimilarity.N];
            for (int i = 0; i < Dissimilarity.N; i++)
            {
                for (int j = i + 1; j < Dissimilarity.N; j++)
                {
                    // Coincident points have distance 0; their entry stays 0 instead of dividing
                    // by zero.
                    if (distX0[i, j] > 0)
                    {
                        B[i, j] = B[j, i] = -Dissimilarity[i, j] / distX0[i, j];
                    }
                }
            }
            // Each diagonal entry is minus the sum of its row's other entries, so every row of B
            // sums to zero.
            for (int i = 0; i < Dissimilarity.N; i++)
            {
                B[i, i] = 0;
                for (int j = 0; j < Dissimilarity.N; j++)
                {
                    if (j != i)
                    {
                        B[i, i] -= B[i, j];
                    }
                }
            }

            var BB = (ILArray<double>)B;
            var X0 = (ILArray<double>)x0;
            var XBn = (ILArray<double>)(ILMath.multiply(X0, BB) * (1.0 / Dissimilarity.N));
            var res = new double[Dissimilarity.N, 2];
            // Copies N * 2 doubles of 8 bytes each from the product into the result.
            Buffer.BlockCopy(XBn.ToArray(), 0, res, 0, Dissimilarity.N * 2 * 8);
            return res;
        }

        public class StepEventArgs : System.EventArgs
        {
            public double[,] X { get; set; }
            public double Stress { get; set; }
            public int StepNumber { get; set; }
        }

        /// <summary>
        /// Backing delegate for AfterEachStep; Solve reads it directly.
        /// </summary>
        private System.EventHandler<StepEventArgs> lr;
        public event System.EventHandler<StepEventArgs> AfterEachStep
        {
            // Adds the handler in a CompareExchange loop that retries if another thread changed lr
            // between the read and the swap, so concurrent subscriptions are not lost.
            add
            {
                System.EventHandler<StepEventArgs> lrOld;
                System.EventHandler<StepEventArgs> lrNew;

                do
                {
                    lrOld = lr;
                    lrNew = (System.EventHandler<StepEventArgs>)
                        System.Delegate.Combine(lrOld, value);
                }
                while (System.Threading.Interlocked.CompareExchange(ref lr, lrNew, lrOld) != lrOld);
            }

            // The same retry loop, for removal.
            remove
            {
                System.EventHandler<StepEventArgs> lrOld;
                System.EventHandler<StepEventArgs> lrNew;

                do
                {
                    lrOld = lr;
                    lrNew = (System.EventHandler<StepEventArgs>)
                        System.Delegate.Remove(lrOld, value);
                }
                while (System.Threading.Interlocked.CompareExchange(ref lr, lrNew, lrOld) != lrOld);
            }
        }
    }
}
