/*
 * Random helpers over one shared static Random: RandomSeed swaps in a seeded generator for
 * repeatable runs, RandomNormal draws normal values by the Box-Muller transform, and RandomMMM
 * bends them into a bounded range.
 */
using System;

namespace ProceduralMass.Utility
{
    public static class RandomGenerator
    {
        public static Random rand = new Random();

        public static void RandomSeed(int seed)
        {
            rand = new Random(seed);
        }

        /// <summary>
        /// Normal distribution function.
        /// </summary>
        /// <returns></returns>
        public static double RandomNormal()
        {
            double x1 = rand.NextDouble();
            double x2 = rand.NextDouble();
            double r = Math.Sqrt(-2 * Math.Log(x1));
            double theta = 2 * Math.PI * x2;
            // Only the sine output is used, so each value consumes two uniform draws.
            return r * Math.Sin(theta);
        }
        public static double RandomNormal(double mean, double standardDeviation)
        {
            if (standardDeviation <= 0.0)
            {
                string msg = String.Format("Shape must be positive. Received {0}.", standardDeviation);
                throw new ArgumentOutOfRangeException(msg);
            }
            return mean + standardDeviation * RandomNormal();
        }

        /// <summary>
        /// Positive draws scale toward max and negative toward min, each clamped. Mean 10, min 4,
        /// max 20: r = 0.5 gives 15 and r = -0.5 gives 7.
        /// </summary>
        public static double RandomMMM(double mean, double min, double max, double factor = 3.0)
        {
            double r = RandomNormal() / factor;
            return (r >= 0) ? Math.Min(mean + (max - mean) * r, max) : Math.Max(mean + (mean - min) * r, min);
        }
    }
}
