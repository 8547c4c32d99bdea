using System.Linq;
using ProceduralMass.Common;
using ProceduralMass.Mass;
using ProceduralMass.Utility.Geometry;
using SlimDX;

namespace ProceduralMass.Variation
{
    /// <summary>
    /// One weighted term of the energy minimised by the annealing search. SetSample must be called
    /// before Calculate.
    /// </summary>
    public abstract class EnergyItem
    {
        /// <summary>
        /// Set target building to measure
        /// </summary>
        /// <param name="sample"></param>
        /// <param name="parcel"></param>
        public abstract void SetSample(MassBuilding sample, Parcel parcel);
        /// <summary>
        /// Building to measure energy
        /// </summary>
        public MassBuilding Building { get; set; }
        /// <summary>
        /// Calculate energy
        /// </summary>
        /// <returns>An energy value ranged from 0 to 1, the lower the better</returns>
        public abstract float Calculate(MassBuilding building, Parcel parcel, out SimulatedAnnealing.SpecialOperation operation, float[] weights);
        /// <summary>
        /// To re-proposal a new candidate.
        /// </summary>
        /// <param name="building"></param>
        /// <param name="parcel"></param>
        /// <param name="operation"></param>
        /// <param name="weights"></param>
        public virtual void ReProposal(MassBuilding building, Parcel parcel, out SimulatedAnnealing.SpecialOperation operation, float[] weights)
        {
            // By default no special operation is proposed. Subclasses override this to steer the
            // next candidate.
            operation = null;
        }
        /// <summary>
        /// Measure weight
        /// </summary>
        public float Weight { get; set; }
        public SimulatedAnnealing SA { get; set; }
    }
}
