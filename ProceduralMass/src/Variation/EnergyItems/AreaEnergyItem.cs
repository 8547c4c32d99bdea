using System.Collections.Generic;
using ProceduralMass.Mass;
using ProceduralMass.Utility.Geometry;

namespace ProceduralMass.Variation.EnergyItems
{
    /// <summary>
    /// Penalises the ground coverage (footprint area over parcel area) as a squared relative
    /// difference from the sample's coverage.
    /// </summary>
    public class AreaEnergyItem : EnergyItem
    {
        private UnionShape us = new UnionShape();

        /// <summary>
        /// The coverage aimed at; learnt from the sample unless FixedRatio is set.
        /// </summary>
        public float Ratio { get; set; }

        /// <summary>
        /// Keeps Ratio as set when the sample is given.
        /// </summary>
        public bool FixedRatio { get; set; }

        public override void SetSample(MassBuilding sample, Parcel parcel)
        {
            if (!FixedRatio)
            {
                Ratio = Coverage(sample, parcel);
            }
        }

        public override float Calculate(MassBuilding building, Parcel parcel, out SimulatedAnnealing.SpecialOperation operation, float[] weights)
        {
            operation = null;
            float ratio = Coverage(building, parcel);
            // ((c - r) / r)^2; e.g. target 0.5 and coverage 0.6 give 0.04.
            return (ratio - Ratio) * (ratio - Ratio) / Ratio / Ratio;
        }

        /// <summary>
        /// Area of the ground-floor union over the parcel area; 0 for a building without shapes.
        /// </summary>
        private float Coverage(MassBuilding building, Parcel parcel)
        {
            us.Building = building;
            var boundary = us.GetBoundaryUnion(true);
            if (boundary.Count == 0)
            {
                return 0;
            }
            return Area.CalArea(boundary[0].Item1, boundary[0].Item2) / parcel.Area();
        }
    }
}
