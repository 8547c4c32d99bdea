/*
 * Makes random variants of one building by moving its rectangles' packed parameters along
 * directions drawn from a few Hessian eigenvectors. Generate prepares the optimizer, takes the
 * bases and the QP's linear constraints, and reads the current vector with GetX. Each trial scales
 * a random unit direction to a random length. TestSatisfy then checks the constraints and, when
 * TargetEnergy is set, the total energy. Passing vectors are applied and cloned, and the original
 * vector is put back after every trial.
 */
using ProceduralMass.Mass;
using ProceduralMass.Mass.Shape;
using ProceduralMass.Optimization;
using ProceduralMass.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace ProceduralMass.Variation
{
    public class RandomVariation
    {
        /// <summary>
        /// Supplies the per-trial seeds and step lengths. It is separate from RandomGenerator,
        /// which draws the normals.
        /// </summary>
        private Random rand = new Random();

        /// <summary>
        /// Optimization procedure.
        /// </summary>
        public ConstrainedGradientOptimization Optimization { get; set; }

        /// <summary>
        /// The index of building to generate.
        /// </summary>
        public int BuildingIndex { get; set; }

        /// <summary>
        /// Get the building to generate.
        /// </summary>
        public MassBuilding Building { get { return Optimization.Buildings[BuildingIndex]; } }

        /// <summary>
        /// Get the parcel.
        /// </summary>
        public Parcel Parcel { get { return Optimization.Parcels[BuildingIndex]; } }

        /// <summary>
        /// Minimum length of the generated vectors.
        /// </summary>
        public double MinLength { get; set; }

        /// <summary>
        /// Maximum length of the generated vectors.
        /// </summary>
        public double MaxLength { get; set; }

        /// <summary>
        /// The target total energy.
        /// </summary>
        public float TargetEnergy { get; set; }

        /// <summary>
        /// Generate random samples.
        /// </summary>
        /// <param name="trynum">The number trials.</param>
        /// <returns>The generated samples.</returns>
        public List<MassBuilding> Generate(int trynum)
        {
            var result = new List<MassBuilding>();
            //we precalculate eigenvectors here
            Optimization.Prepare(Building, -1, BuildingIndex);
            // The Hessian of the prepared building is decomposed, and the returned bases span
            // every sampled direction.
            var hessian = Optimization.CalHessian(Building);
            float[][] bases;
            float[] eigenValues;
            Eigen.CalEigen(hessian, 5, out bases, out eigenValues);
            //we need to know if the generated points satisify linear constraints
            var qp = Optimization.GenerateQP(Building, Parcel);
            var constraints = qp.Constraints;
            var varIdxs = qp.VariableIndices;
            // The unperturbed vector that every trial starts from and is restored to.
            var x = GetX();
            for (int i = 0; i < trynum; i++)
            {
                // A fresh seed from rand reseeds RandomGenerator each trial, so the normals behind
                // one direction follow from that single seed.
                var randomSeed = rand.Next();
                RandomGenerator.RandomSeed(randomSeed);
                var direction = RandomDirection(bases);
                // The length is uniform in [MinLength, MaxLength); with 1 and 3 and a draw of 0.5
                // it is 2, and the unit direction is scaled to it.
                double length = rand.NextDouble()*(MaxLength-MinLength) + MinLength;
                for (int j = 0; j < direction.Length; j++)
                {
                    direction[j] *= length;
                }
                var nx = new double[x.Length];
                for (int j = 0; j < nx.Length; j++)
                {
                    nx[j] = x[j] + direction[j];
                }
                // TestSatisfy can write nx into the shapes, so both branches re-apply x. The clone
                // is taken while nx is applied.
                if(TestSatisfy(nx,constraints,varIdxs))
                {
                    Apply(nx);
                    result.Add((MassBuilding)Building.Clone());
                    Apply(x);
                }
                else
                {
                    Apply(x);
                }
            }
            return result;
        }

        /// <summary>
        /// Get the parameter vector, the result is [X,Y,Size1,Size2,...]
        /// </summary>
        public double[] GetX()
        {
            // Each shape takes four slots, 4i to 4i+3. Here | acts as + because i<<2 has its two
            // low bits clear, so i=2 gives 8, 9, 10 and 11. Apply and TestSatisfy use the same
            // layout.
            var x = new double[Building.Shapes.Count << 2];
            for (int i = 0; i < Building.Shapes.Count; i++)
            {
                var shape = Building.Shapes[i] as MassRectangle;
                x[i << 2] = shape.X;
                x[(i << 2) | 1] = shape.Y;
                x[(i << 2) | 2] = shape.Size1;
                x[(i << 2) | 3] = shape.Size2;
            }
            return x;
        }

        /// <summary>
        /// Generate a random vector.
        /// </summary>
        public double[] RandomDirection()
        {
            // Independent standard normals scaled to length one give a direction with no preferred
            // orientation.
            var dir = new double[Building.Shapes.Count << 2];
            for (int i = 0; i < dir.Length; i++)
            {
                dir[i] = RandomGenerator.RandomNormal();
            }
            var len = dir.Sum((vi) => vi * vi);
            len = Math.Sqrt(len);
            for (int i = 0; i < dir.Length; i++)
            {
                dir[i] /= len;
            }
            return dir;
        }

        /// <summary>
        /// Generate a random vector.
        /// </summary>
        public double[] RandomDirection(float[][] bases)
        {
            // Each basis vector is weighted by its own normal draw and summed per component, which
            // keeps the direction within the span of bases. Each basis needs at least four entries
            // per shape.
            var dir = new double[Building.Shapes.Count << 2];
            var factors = new double[bases.Length];
            for (int i = 0; i < factors.Length; i++)
            {
                factors[i] = RandomGenerator.RandomNormal();
            }
            for (int i = 0; i < dir.Length; i++)
            {
                for (int j = 0; j < factors.Length; j++)
                {
                    dir[i] += factors[j] * bases[j][i];
                }
            }
            var len = dir.Sum((vi) => vi * vi);
            len = Math.Sqrt(len);
            for (int i = 0; i < dir.Length; i++)
            {
                dir[i] /= len;
            }
            return dir;
        }

        /// <summary>
        /// Apply the parameter vector to the building.
        /// </summary>
        public void Apply(double[] cx)
        {
            for (int i = 0; i < Building.Shapes.Count; i++)
            {
                var shape = Building.Shapes[i] as MassRectangle;
                shape.X = (float)cx[(i << 2)];
                shape.Y = (float)cx[(i << 2) | 1];
                shape.Size1 = (float)cx[(i << 2) | 2];
                shape.Size2 = (float)cx[(i << 2) | 3];
            }
        }

        /// <summary>
        /// Returns false at the first failing linear constraint and true if TargetEnergy is zero.
        /// Otherwise it returns whether the total energy at cx is at most TargetEnergy.
        /// </summary>
        private bool TestSatisfy(double[] cx 
            ,List<LinearConstraint> constraints, List<int[]> varIdxs)
        {
            for (int i = 0; i < constraints.Count; i++)
            {
                var c = constraints[i];
                // Each constraint sees only its own c.N variables, picked from cx through
                // varIdxs[i].
                var xp = new double[c.N];
                for (int j = 0; j < xp.Length; j++)
                {
                    int k = varIdxs[i][j];
                    xp[j] = cx[k];
                }
                // The shared threshold is quadrupled for this Verify call only and divided back
                // right after. The check is looser than the setting, and the setting is left
                // unchanged.
                Common.Settings.NumericThreshold *= 4;
                var result = c.Verify(xp);
                Common.Settings.NumericThreshold /= 4;
                if (!result) return false;
            }
            if (TargetEnergy == 0f)
                return true;
            //if satisfies constraints, then calculate energies of the parameter vector
            var x = new double[cx.Length];
            for (int i = 0; i < cx.Length; i++)
            {
                x[i] = cx[i];
            }
            // Energy is computed from the shapes themselves, so the building still holds cx
            // afterward, and Generate restores it.
            for (int i = 0; i < Building.Shapes.Count; i++)
            {
                var shape = Building.Shapes[i] as MassRectangle;
                shape.X = (float)x[(i << 2)];
                shape.Y = (float)x[(i << 2) | 1];
                shape.Size1 = (float)x[(i << 2) | 2];
                shape.Size2 = (float)x[(i << 2) | 3];
            }
            var energy = Optimization.CalCurrentTotalEnergy(false);
            return energy <= TargetEnergy;
        }
    }
}
