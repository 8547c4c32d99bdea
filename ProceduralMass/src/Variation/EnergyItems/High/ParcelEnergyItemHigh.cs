/*
 * Supplies a ParcelEnergyItem for the base part only. TowerItem always returns null.
 */
using ProceduralMass.Mass;

namespace ProceduralMass.Variation.EnergyItems.High
{
    public class ParcelEnergyItemHigh : EnergyItemHigh
    {
        private ParcelEnergyItem _base = new ParcelEnergyItem();
        public override EnergyItem BaseItem { get { return _base; } }

        public override EnergyItem TowerItem { get { return null; } }
    }
}
