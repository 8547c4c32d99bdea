using ProceduralMass.Mass;

namespace ProceduralMass.Variation.EnergyItems
{
    /// <summary>
    /// Penalises differences in shape count from the sample as a squared relative difference.
    /// </summary>
    public class ShapeNumberEnergyItem : EnergyItem
    {
        private int num;

        public override void SetSample(MassBuilding sample, Parcel parcel)
        {
            num = sample.Shapes.Count;
        }

        public override float Calculate(MassBuilding building, Parcel parcel, out SimulatedAnnealing.SpecialOperation operation, float[] weights)
        {
            operation = null;
            int num2 = building.Shapes.Count;
            // ((n - s) / s)^2; e.g. sample 4 and candidate 5 give 0.0625.
            return (float)(num2 - num) * (num2 - num) / num / num;
        }
    }
}
