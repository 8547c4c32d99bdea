/*
 * Acts as a hard parcel constraint: Calculate returns positive infinity as soon as any shape lies
 * outside the parcel and 0 otherwise, so a building with no shapes scores 0. SetSample keeps
 * nothing.
 */
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using ProceduralMass.Mass;
using ProceduralMass.Utility;
using ProceduralMass.Utility.Geometry;

namespace ProceduralMass.Variation.EnergyItems
{
    public class ParcelEnergyItem : EnergyItem
    {
        public override void SetSample(MassBuilding sample, Parcel parcel)
        {
        }

        public override float Calculate(MassBuilding building, Parcel parcel, out SimulatedAnnealing.SpecialOperation operation, float[] weights)
        {
            operation = null;
            float energy;
            foreach (MassShape ms in building.Shapes)
            {
                if (!parcel.IsInside(ms))
                {
                    energy = float.PositiveInfinity;
                    return energy;
                }
            }
            return 0;
        }
    }
}
